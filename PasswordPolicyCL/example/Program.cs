using System;
using PasswordPolicyCL;
using PasswordPolicyCL.Models;

/// <summary>
/// Usage: LoginExample.exe login password. Logs the user in with the password policy and prints
/// the message and the page that the caller should open.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        LoginViewModel model = new LoginViewModel { UserName = args[0], Password = args[1] };
        string msg, pageName;
        new PasswordPolicyRepository().LoginWithPasswordPolicy(model, "127.0.0.1", out msg, out pageName, false);
        Console.WriteLine("Msg: " + msg);
        Console.WriteLine("PageName: " + pageName);
    }
}
