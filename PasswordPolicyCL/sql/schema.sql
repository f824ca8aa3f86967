-- The password-policy database and the main program's tables that it reads, for MariaDB
-- (lower_case_table_names=1: the code names one table usermaster, USERMASTER and Usermaster).

-- The main program's users and settings, reached through ODBC.
CREATE TABLE usermaster (
    Id INT AUTO_INCREMENT PRIMARY KEY,
    Login VARCHAR(100) NOT NULL UNIQUE,
    Name VARCHAR(200),
    Emailid VARCHAR(200),
    Password VARCHAR(100)
);

-- IPADDRESS names the server variable that holds the client's address; SAPLMAILERPATH is the
-- folder of the XML stores, ending in a separator.
CREATE TABLE settings (
    id VARCHAR(50) PRIMARY KEY,
    name VARCHAR(500)
);

-- The password policy, reached through SqlClient.
CREATE TABLE PPASSWORDPOLICYSETTINGS (
    KeyName VARCHAR(100) PRIMARY KEY,
    value VARCHAR(500)
);

CREATE TABLE PAASSWORDPOLICY (
    USERID VARCHAR(50) NOT NULL,
    LoginID VARCHAR(100) NOT NULL PRIMARY KEY,
    FULLNAME VARCHAR(200),
    CURRENTPASSWORD VARCHAR(100),
    EXPIRYDATE DATETIME,
    LASTLOGINIP VARCHAR(100),
    LASTLOGINDATE DATETIME
);

CREATE TABLE PSECURITYQUESTIONS (
    id INT PRIMARY KEY,
    question VARCHAR(500) NOT NULL
);

-- Each user's security question and answer.
CREATE TABLE PUSERSECURITYANSWERS (
    LoginID VARCHAR(100) NOT NULL,
    QUESTIONID INT NOT NULL,
    ANSWER VARCHAR(500),
    ISACTIVE BOOLEAN NOT NULL DEFAULT TRUE,
    PRIMARY KEY (LoginID, QUESTIONID)
);

INSERT INTO settings (id, name) VALUES
    ('IPADDRESS', 'REMOTE_ADDR'),
    ('SAPLMAILERPATH', '/var/lib/passwordpolicy/');

INSERT INTO PPASSWORDPOLICYSETTINGS (KeyName, value) VALUES
    ('SEQURITYQUESTIONMANDATORY', 'TRUE'),
    ('TEMPERORYPASSWORDLENGTH', '10'),
    ('TEMPERORYPASSWORDEXPIREDDAYS', '7'),
    ('PASSWORDEXPIREDDAYS', '90');

INSERT INTO PSECURITYQUESTIONS (id, question) VALUES
    (1, 'What is the name of your first school?'),
    (2, 'In which city were you born?'),
    (3, 'What was the name of your first pet?');

-- The stored procedures that PasswordPolicyRepository calls, with the parameter names, types and
-- directions that it sends. Parameters may share a name with a column (UserID and USERID are one
-- name here), so every column is named through its table's alias. IsJALTELIOPortal is accepted
-- and has no effect: there is one user table.
DELIMITER //

CREATE FUNCTION fn_PolicySetting(keyName VARCHAR(100)) RETURNS INT READS SQL DATA
    RETURN COALESCE((SELECT CAST(s.value AS SIGNED) FROM PPASSWORDPOLICYSETTINGS s WHERE s.KeyName = keyName), 0)//

-- Stores a password's MD5 in the policy and in usermaster, expiring in the given days.
CREATE PROCEDURE pr_StorePassword(IN login VARCHAR(100), IN md5Password VARCHAR(100), IN expiryDays INT)
BEGIN
    UPDATE PAASSWORDPOLICY p SET p.CURRENTPASSWORD = md5Password, p.EXPIRYDATE = NOW() + INTERVAL expiryDays DAY WHERE p.LoginID = login;
    UPDATE usermaster u SET u.Password = md5Password WHERE u.Login = login;
END//

CREATE PROCEDURE pr_AddNewUser(IN UserID VARCHAR(50), IN UserName VARCHAR(100), IN FullName VARCHAR(200),
    IN Password VARCHAR(100), IN MD5Password VARCHAR(100), IN IsJALTELIOPortal BOOLEAN,
    OUT Msg VARCHAR(200), OUT MailMsg VARCHAR(200))
BEGIN
    IF EXISTS (SELECT 1 FROM PAASSWORDPOLICY p WHERE p.LoginID = UserName) THEN
        SET Msg = 'User already exists in password policy.';
    ELSE
        INSERT INTO PAASSWORDPOLICY (USERID, LoginID, FULLNAME, CURRENTPASSWORD, EXPIRYDATE)
            VALUES (UserID, UserName, FullName, MD5Password, NOW() + INTERVAL fn_PolicySetting('TEMPERORYPASSWORDEXPIREDDAYS') DAY);
        SET Msg = 'User added successfully in password policy.';
        SET MailMsg = CONCAT('Your login id is <b>', UserName, '</b> and your password is <b>', Password, '</b>.');
    END IF;
END//

CREATE PROCEDURE pr_GetSecurityQuestionOfUser(IN userId VARCHAR(100), IN IsJALTELIOPortal BOOLEAN,
    OUT Msg VARCHAR(800), OUT PageName VARCHAR(200), OUT questionID INT)
BEGIN
    SET questionID = COALESCE((SELECT a.QUESTIONID FROM PUSERSECURITYANSWERS a WHERE a.LoginID = userId AND a.ISACTIVE LIMIT 1), 0);
    IF questionID = 0 THEN
        SET Msg = 'Security question is not set.';
        SET PageName = 'SecurityQuestions.aspx';
    ELSE
        SET Msg = '';
        SET PageName = 'ForgotPassword.aspx';
    END IF;
END//

CREATE PROCEDURE pr_SetSecurityQuestionAnswer(IN userId VARCHAR(100), IN questionId INT, IN answer VARCHAR(500),
    IN isActive BOOLEAN, IN IsJALTELIOPortal BOOLEAN, OUT Msg VARCHAR(800), OUT PageName VARCHAR(200))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM PSECURITYQUESTIONS q WHERE q.id = questionId) THEN
        SET Msg = 'Please select a security question.';
        SET PageName = 'SecurityQuestions.aspx';
    ELSE
        IF isActive THEN
            UPDATE PUSERSECURITYANSWERS a SET a.ISACTIVE = FALSE WHERE a.LoginID = userId;
        END IF;
        INSERT INTO PUSERSECURITYANSWERS (LoginID, QUESTIONID, ANSWER, ISACTIVE) VALUES (userId, questionId, answer, isActive)
            ON DUPLICATE KEY UPDATE ANSWER = answer, ISACTIVE = isActive;
        SET Msg = 'Security question and answer saved successfully.';
        SET PageName = 'DynamicLogin.html';
    END IF;
END//

CREATE PROCEDURE pr_EditSecurityQuestionAnswer(IN userId VARCHAR(100), IN questionId INT, IN answer VARCHAR(500),
    IN isActive BOOLEAN, IN IsJALTELIOPortal BOOLEAN, OUT Msg VARCHAR(800), OUT PageName VARCHAR(200))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM PUSERSECURITYANSWERS a WHERE a.LoginID = userId) THEN
        SET Msg = 'Security question is not set.';
        SET PageName = 'SecurityQuestions.aspx';
    ELSE
        CALL pr_SetSecurityQuestionAnswer(userId, questionId, answer, isActive, IsJALTELIOPortal, Msg, PageName);
        IF Msg LIKE '%successfully%' THEN
            SET Msg = 'Security question and answer updated successfully.';
        END IF;
    END IF;
END//

CREATE PROCEDURE pr_ForgotPassword(IN userId VARCHAR(100), IN QuestionID INT, IN SecurityAnswer VARCHAR(500),
    IN IpAddress VARCHAR(100), IN newPassword VARCHAR(100), IN MD5NewPassword VARCHAR(100), IN IsJALTELIOPortal BOOLEAN,
    OUT Msg VARCHAR(800), OUT PageName VARCHAR(200), OUT EmailID VARCHAR(200), OUT MailMsg VARCHAR(2500))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM PUSERSECURITYANSWERS a
                   WHERE a.LoginID = userId AND a.QUESTIONID = QuestionID AND a.ISACTIVE AND a.ANSWER = SecurityAnswer) THEN
        SET Msg = 'Security answer is wrong.';
        SET PageName = 'ForgotPassword.aspx';
    ELSE
        CALL pr_StorePassword(userId, MD5NewPassword, fn_PolicySetting('TEMPERORYPASSWORDEXPIREDDAYS'));
        SELECT u.Emailid, CONCAT('Hello <b>', u.Name, '</b>, <BR/><BR/>Your new password is <b>', newPassword,
            '</b>.<BR/> Please change it after you log in.') INTO EmailID, MailMsg FROM usermaster u WHERE u.Login = userId;
        SET Msg = 'Please check email for new password.';
        SET PageName = 'DynamicLogin.html';
    END IF;
END//

CREATE PROCEDURE pr_LoginWithPasswordPolicy(IN UserId VARCHAR(100), IN Password VARCHAR(100), IN Md5 VARCHAR(100),
    IN IpAddress VARCHAR(100), IN IsFollowsPasswordPolicy VARCHAR(10), IN IsJALTELIOPortal BOOLEAN,
    OUT Msg VARCHAR(800), OUT PageName VARCHAR(200))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM PAASSWORDPOLICY p WHERE p.LoginID = UserId AND p.CURRENTPASSWORD = Md5) THEN
        SET Msg = 'Invalid login id or password.';
        SET PageName = 'DynamicLogin.html';
    ELSEIF EXISTS (SELECT 1 FROM PAASSWORDPOLICY p WHERE p.LoginID = UserId AND p.EXPIRYDATE <= NOW()) THEN
        SET Msg = 'Your password has expired. Please change your password.';
        SET PageName = 'ChangePassword.aspx';
    ELSEIF IsFollowsPasswordPolicy = 'False' THEN
        SET Msg = 'Your password does not follow the password policy. Please change your password.';
        SET PageName = 'ChangePassword.aspx';
    ELSE
        UPDATE PAASSWORDPOLICY p SET p.LASTLOGINIP = IpAddress, p.LASTLOGINDATE = NOW() WHERE p.LoginID = UserId;
        SET Msg = 'Login successful.';
        SET PageName = 'Dashboard.aspx';
    END IF;
END//

CREATE PROCEDURE pr_PwdPolicy_ChangePassword(IN userId VARCHAR(100), IN oldPassword VARCHAR(100), IN newPassword VARCHAR(100),
    IN MD5OldPassord VARCHAR(100), IN MD5NewPassword VARCHAR(100), IN IsJALTELIOPortal BOOLEAN,
    OUT Msg VARCHAR(800), OUT PageName VARCHAR(200), OUT EmailID VARCHAR(200), OUT MailMsg VARCHAR(2500))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM PAASSWORDPOLICY p WHERE p.LoginID = userId AND p.CURRENTPASSWORD = MD5OldPassord) THEN
        SET Msg = 'Old password is wrong.';
        SET PageName = 'ChangePassword.aspx';
    ELSE
        CALL pr_StorePassword(userId, MD5NewPassword, fn_PolicySetting('PASSWORDEXPIREDDAYS'));
        SELECT u.Emailid, CONCAT('Hello <b>', u.Name, '</b>, <BR/><BR/>Your password has been changed.')
            INTO EmailID, MailMsg FROM usermaster u WHERE u.Login = userId;
        SET Msg = 'Password changed successfully.';
        SET PageName = 'DynamicLogin.html';
    END IF;
END//

CREATE PROCEDURE pr_AdminPasswordReset(IN userId VARCHAR(100), IN IpAddress VARCHAR(100), IN newPassword VARCHAR(100),
    IN MD5NewPassword VARCHAR(100), IN IsHoleModuleReset BOOLEAN, IN IsJALTELIOPortal BOOLEAN,
    OUT Msg VARCHAR(800), OUT PageName VARCHAR(200), OUT EmailID VARCHAR(200), OUT MailMsg VARCHAR(2500))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM PAASSWORDPOLICY p WHERE p.LoginID = userId) THEN
        SET Msg = 'User does not exist in password policy.';
    ELSE
        CALL pr_StorePassword(userId, MD5NewPassword, fn_PolicySetting('TEMPERORYPASSWORDEXPIREDDAYS'));
        IF IsHoleModuleReset THEN
            DELETE a FROM PUSERSECURITYANSWERS a WHERE a.LoginID = userId;
        END IF;
        SET EmailID = (SELECT u.Emailid FROM usermaster u WHERE u.Login = userId);
        SET MailMsg = CONCAT('Your password has been reset. Your new password is <b>', newPassword, '</b>.');
        SET Msg = 'Password reset successfully.';
        SET PageName = 'DynamicLogin.html';
    END IF;
END//

CREATE PROCEDURE pr_SetAutoPasswordInPassPoly(IN UserID VARCHAR(50), IN UserName VARCHAR(100), IN Name VARCHAR(200),
    IN Password VARCHAR(100), IN MD5Password VARCHAR(100), IN IsJALTELIOPortal BOOLEAN,
    OUT Msg VARCHAR(200), OUT MailMsgUser VARCHAR(2500), OUT MailMsgPass VARCHAR(2500))
BEGIN
    INSERT INTO PAASSWORDPOLICY (USERID, LoginID, FULLNAME, CURRENTPASSWORD, EXPIRYDATE)
        VALUES (UserID, UserName, Name, MD5Password, NOW() + INTERVAL fn_PolicySetting('TEMPERORYPASSWORDEXPIREDDAYS') DAY)
        ON DUPLICATE KEY UPDATE CURRENTPASSWORD = MD5Password, EXPIRYDATE = VALUES(EXPIRYDATE);
    UPDATE usermaster u SET u.Password = MD5Password WHERE u.Login = UserName;
    SET Msg = 'Password set successfully.';
    SET MailMsgUser = CONCAT('Hello <b>', Name, '</b>, <BR/><BR/>Your login id is <b>', UserName, '</b>.');
    SET MailMsgPass = CONCAT('Hello <b>', Name, '</b>, <BR/><BR/>Your password is <b>', Password, '</b>.');
END//

CREATE PROCEDURE pr_GetExpiredUserDetails(OUT Msg VARCHAR(800))
BEGIN
    SELECT p.USERID, p.LoginID, p.FULLNAME, p.EXPIRYDATE FROM PAASSWORDPOLICY p WHERE p.EXPIRYDATE <= NOW() ORDER BY p.LoginID;
    SET Msg = CONCAT((SELECT COUNT(*) FROM PAASSWORDPOLICY p WHERE p.EXPIRYDATE <= NOW()), ' users have expired passwords.');
END//

CREATE PROCEDURE pr_UpdateUserLoginId(IN UserID VARCHAR(50), IN LoginID VARCHAR(100), IN IsJALTELIOPortal BOOLEAN,
    OUT Msg VARCHAR(200), OUT MailMsg VARCHAR(200))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM PAASSWORDPOLICY p WHERE p.USERID = UserID) THEN
        SET Msg = 'User does not exist in password policy.';
    ELSE
        UPDATE PAASSWORDPOLICY p SET p.LoginID = LoginID WHERE p.USERID = UserID;
        SET Msg = 'Login id updated successfully.';
        SET MailMsg = CONCAT('Your login id is now <b>', LoginID, '</b>.');
    END IF;
END//

DELIMITER ;
