// Stand-in for the game's dwd.core account (assembly sausage-core): the signed-in account, which
// the host fills. No sign-in is made.
namespace dwd.core.account
{
    public class AccountID
    {
        private readonly string id;

        public AccountID(string id)
        {
            this.id = id;
        }

        public override string ToString()
        {
            return id;
        }
    }

    public class Account
    {
        public string Username;
        public AccountID Id;
    }

    public class AccountProvider
    {
        public bool Initialized { get; set; }
        public Account Account { get; set; }
    }
}
