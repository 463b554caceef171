/*
 * Exception carrying only a message, thrown by the command and extra parsers on malformed input.
 */
using System;

namespace XamarinAlrelioCore.signer
{
	
	public class AlrelioSignerException : Exception
	{
		
		public AlrelioSignerException(String s) : base(s) {
		}
		
	}
}
