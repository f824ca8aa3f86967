/*
 * Plain data classes with settable properties and no behavior of their own. They carry login
 * credentials, security-question ids and answers, password-change fields, IP addresses and flags
 * between whatever code fills and reads them.
 */
namespace PasswordPolicyCL.Models
{
    public class LoginViewModel
    {
        public string UserName { get; set; }
       
        public string Password { get; set; }
       
    }

    public class ForgotPasswordModel
    {
        public string UserName { get; set; }

        /// <summary>
        /// Unset, this stays 0, the int default.
        /// </summary>
        public int QuestionId { get; set; }

        public string SecurityAnswer { get; set; }
        
        public string IpAddress { get; set; }

        public bool isActive { get; set; }

    }

    /// <summary>
    /// These password properties accept any string, null included; any matching of NewPassword
    /// against ConfirmNewPassword must happen in the code that reads this model.
    /// </summary>
    public class ChangePasswordModel
    {
        public string CurrentPassword { get; set; }
        
        public string NewPassword { get; set; }

        public string ConfirmNewPassword { get; set; }

        public string UserName { get; set; }

        public bool fl { get; set; }

    }

    public class AddSecurityQuestionAnswerModel
    {
        public string UserName { get; set; }
        public int QuestionId { get; set; }
        public string Answer { get; set; }
        public bool isActive { get; set; }
    }

    /// <summary>
    /// Same property set as AddSecurityQuestionAnswerModel, kept as a separate type.
    /// </summary>
    public class EditSecurityQuestionAnswerModel
    {
        public string UserName { get; set; }
        public int QuestionId { get; set; }
        public string Answer { get; set; }
        public bool isActive { get; set; }
    }

    public class ResetuserPassowrd
    {
        public string UserName { get; set; }
        public string IpAddress { get; set; }
        public bool isHoleModuleReset { get; set; }
    }
}
