-- Queues a mail for sending.
INSERT INTO Mail_Queue (Profile_Id, To_Addresses, Subject, Body, Is_Body_Html, Create_Id, Create_Date)
VALUES (@Profile_Id, @To_Addresses, @Subject, @Body, @Is_Body_Html, @Create_Id, @Now);
SELECT last_insert_rowid() AS MailId;
