// Stand-in for Acr.UserDialogs' UserDialogs: the static entry point to the dialogs. The host may
// replace Instance (a platform implementation); by default the dialogs go to the console.
namespace Acr.UserDialogs;

public static class UserDialogs
{
    public static IUserDialogs Instance { get; set; } = new UserDialogsImpl();
}
