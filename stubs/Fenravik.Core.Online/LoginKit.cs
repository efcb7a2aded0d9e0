// Stand-in for the maker's sign-in kit, which is not rebuilt here: there is no sign-in service,
// so the user stays signed out and the login popup items do nothing.
using System.Windows.Controls;

namespace Fenravik.Core.LoginKit.Services
{
    public class LoginKitManager
    {
        public static LoginKitManager Instance { get; } = new();

        public void InitializeResource()
        {
        }
    }
}

namespace Fenravik.Core.LoginKit.Controls
{
    public class UcPopupItemLoginUser : UserControl
    {
        public void Execute()
        {
        }
    }

    public class UcPopupItemPoint : UserControl
    {
        public void Execute()
        {
        }
    }
}
