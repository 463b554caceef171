/*
 * Holds one signature read from file metadata: its type, public key, signature text, and a version
 * the constructor sets to 1.
 */
using System;

namespace XamarinAlrelioCore.signer {
	public class KSignature {
		public enum Type {BITCOIN, UNSUPPORTED}

		public Type type { get; set; }
		public string publicKey { get; set; }
		public string signature { get; set; }
		public int version { get; set; }

		public KSignature(Type type, string publicKey, string signature) {
			this.type = type;
			this.publicKey = publicKey;
			this.signature = signature;
			this.version = 1;
		}
	}
}
