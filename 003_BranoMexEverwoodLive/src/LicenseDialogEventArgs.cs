/*
 * Carries a product's identity, version, edition, build date and license status to a license
 * dialog handler, and carries the handler's reply back. The constructor fixes the descriptive
 * values in readonly fields. The handler then sets Action and, as needed, Username, Password or
 * Filename, which the raiser reads after the call returns.
 */
#region Using

using System;
using System.Runtime.InteropServices;
using Licensing;
using ProductEdition = Licensing.ModeKind;
using LicenseDialogReason = Licensing.LicenseStatus;

#endregion

namespace BranoMex.Everwood.Live {
	#region Event Args

	/// <summary>
	/// The sender is typed as Statement, while the args keep their own Statement taken from an
	/// untyped object.
	/// </summary>
	internal delegate void LicenseDialogEventHandler(Statement aSender, LicenseDialogEventArgs ea);

	/// <summary>
	/// EventArgs for license dialog; internal use only
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal sealed class LicenseDialogEventArgs : EventArgs {
		/// <summary>
		/// Minor version comes before major in the parameter list, so positional callers must pass
		/// minor first. An omitted minor, major or days-left value defaults to 0.
		/// </summary>
		public LicenseDialogEventArgs(
			Object aStatement,
			String aProductName,
			Guid aGuid,
			ProductEdition aEdition,
			[Optional, DefaultParameterValue(0)] Int32 aMin,
			[Optional, DefaultParameterValue(0)] Int32 aMaj,
			Boolean aBeta,
			DateTime aBuildDate,
			LicenseDialogReason aReason,
			[Optional, DefaultParameterValue(0)] Int32 aDaysLeft)
			: base() {
			// The as cast leaves Statement null when aStatement is not a Statement, rather than
			// throwing.
			this.mStatement = aStatement as Statement;
			this.mProductName = aProductName;
			this.mProductGuid = aGuid;
			this.mMajorVersion = aMaj;
			this.mMinorVersion = aMin;
			this.mEdition = aEdition;
			this.mBuildDate = aBuildDate;
			this.mReason = aReason;
			this.mDaysLeft = aDaysLeft;
			this.mBeta = aBeta;
		}

		private readonly Statement mStatement;
		public Statement Statement { get { return this.mStatement; } }

		private readonly String mProductName;
		public String ProductName { get { return this.mProductName; } }

		private readonly Guid mProductGuid;
		public Guid ProductGuid { get { return this.mProductGuid; } }

		private readonly ProductEdition mEdition;
		public ProductEdition Edition { get { return this.mEdition; } }

		private readonly LicenseDialogReason mReason;
		public LicenseDialogReason Reason { get { return this.mReason; } }

		private readonly Int32 mDaysLeft;
		public Int32 DaysLeft { get { return this.mDaysLeft; } }

		private readonly Int32 mMinorVersion;
		public Int32 MinorVersion { get { return this.mMinorVersion; } }

		private readonly Int32 mMajorVersion;
		public int MajorVersion { get { return this.mMajorVersion; } }

		private readonly DateTime mBuildDate;
		public DateTime BuildDate { get { return this.mBuildDate; } }

		private readonly Boolean mBeta;
		public Boolean Beta { get { return this.mBeta; } }

		/// <summary>
		/// Starts as Cancel, so a handler that never sets Action is read as a cancel.
		/// </summary>
		private LicenseDialogAction mAction = LicenseDialogAction.Cancel;
		public LicenseDialogAction Action { get { return this.mAction; } set { this.mAction = value; } }

		/// <summary>
		/// Username, Password and Filename stay null until a handler assigns them.
		/// </summary>
		private String mUsername;
		public String Username { get { return this.mUsername; } set { this.mUsername = value; } }

		private String mPassword;
		public String Password { get { return this.mPassword; } set { this.mPassword = value; } }

		private String mFilename;
		public String Filename { get { return this.mFilename; } set { this.mFilename = value; } }
	}

	#endregion
}
