namespace Services.Components.InternetAccess.User
{
    /// <summary>
    ///     The cloud user's e-mail and names; empty when they could not be read.
    /// </summary>
    public class UserAccountInfo
    {
        public UserAccountInfo()
        {
        }

        public UserAccountInfo(string email, string firstName, string lastName)
        {
            this.Email = email;
            this.FirstName = firstName;
            this.LastName = lastName;
        }

        public string Email { get; private set; }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }
    }
}
