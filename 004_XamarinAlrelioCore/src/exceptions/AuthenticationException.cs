/*
 * Defines an exception that carries a reason code, plus ready-made instances for each
 * authentication failure, each pairing its code with a user-facing message.
 */
using System;

namespace XamarinAlrelioCore.exceptions {
	public class KXException : Exception {
		public enum KXExceptionCode {
			RequireLowerSecurityLevel,
			RequireFidoKey,
			BadUsernameOrPassword,
			NotAuthorized,
			OldApp
		}
		/// <summary>
		/// The constructors without a code leave this at the enum default,
		/// RequireLowerSecurityLevel, the first member.
		/// </summary>
		public KXExceptionCode Code { get; private set; }

		public KXException() : base() {
		}

		public KXException(KXExceptionCode code) : base() {
			Code = code;
		}
		public KXException(string msg) : base(msg) {
		}

		public KXException(KXExceptionCode code, string msg) : base(msg) {
			Code = code;
		}

	}

	/// <summary>
	/// The static properties return plain KXException objects, not AuthenticationException, so
	/// callers catch KXException and branch on Code.
	/// </summary>
	public class AuthenticationException : KXException {
		/// <summary>
		/// Each getter builds a new instance on every access, so no instance is shared between
		/// throws.
		/// </summary>
		public static KXException RequireLowerSecurityLevel { get {
				return new KXException(KXExceptionCode.RequireLowerSecurityLevel, "Should not print this");
			} }
		public static KXException RequireFidoKey { get {
				return new KXException(KXExceptionCode.RequireFidoKey, "FIDO is enabled on your desktop app. You need to desactivate it while you connect this device, and activate it again.");
			} }
		public static KXException BadUsernameOrPassword { get {
			return new KXException(KXExceptionCode.BadUsernameOrPassword, "The given username or password is invalid.");
		} }
		public static KXException ApplicationOutOfDate { get {
			return new KXException(KXExceptionCode.OldApp, "The application needs to be updated.");
		} }
		public static KXException TokenInvalidOrExpired { get {
				return new KXException(KXExceptionCode.NotAuthorized, "Your credentials have expired. Please logout and login again.");
			} }


	}
}
