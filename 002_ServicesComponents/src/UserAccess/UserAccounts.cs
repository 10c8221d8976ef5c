/*
 * Holds the operator and viewer UserAccount as an immutable pair. Each is set once by the
 * constructor and exposed through read-only properties.
 */
using Core.Components.Settings;

namespace Services.Components.UserAccess {
	public class UserAccounts {
		private readonly UserAccount operatorAccount;
		private readonly UserAccount viewerAccount;

		public UserAccounts(UserAccount operatorAccount, UserAccount viewerAccount) {
			this.operatorAccount = operatorAccount;
			this.viewerAccount = viewerAccount;
		}

		public UserAccount OperatorAccount {
			get { return this.operatorAccount; }
		}

		public UserAccount ViewerAccount {
			get { return this.viewerAccount; }
		}
	}
}
