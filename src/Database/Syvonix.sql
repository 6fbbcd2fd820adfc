CREATE TABLE AV_DatabaseVersion ([Version] TEXT(50));
CREATE TABLE AV_Servers (ServerId LONG PRIMARY KEY, ServerName TEXT(255), [Version] TEXT(50), SyvonixVistaServerMode LONG DEFAULT 1);
CREATE TABLE AV_Surveys (SurveyId LONG PRIMARY KEY, ServerId LONG);
