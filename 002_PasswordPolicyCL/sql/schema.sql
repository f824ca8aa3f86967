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
