/*
 * Feeds ChangePassword new passwords that each lack one trait of an eight-character mix of
 * capital, small letter, digit and symbol. For every one it expects a plain Exception carrying the
 * policy message.
 */
using System;
using PasswordPolicyCL;
using PasswordPolicyCL.Models;
using Xunit;

namespace PasswordPolicyCL.Tests
{
    public class PasswordPolicyTests
    {
        [Theory]
        [InlineData("Ab1!xyz")]
        [InlineData("ab1!xyzw")]
        [InlineData("AB1!XYZW")]
        [InlineData("Abc!xyzw")]
        [InlineData("Ab1cxyzw")]
        public void ChangePasswordRefusesAPasswordThatBreaksARuleOfThePolicy(string newPassword)
        {
            // No row is ever inserted for 'nobody', so the refusal has to come without the user
            // being found.
            ChangePasswordModel model = new ChangePasswordModel { UserName = "nobody", CurrentPassword = "Old#Pass1", NewPassword = newPassword };
            string msg, pageName, emailID, mailMsg;
            Exception refused = Assert.Throws<Exception>(() => new PasswordPolicyRepository().ChangePassword(model, false, out msg, out pageName, out emailID, out mailMsg));
            Assert.Equal("Password does not follows password policy!", refused.Message);
        }
    }
}
