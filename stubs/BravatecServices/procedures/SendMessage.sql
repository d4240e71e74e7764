-- A message from one user to another (the events pages tell organisers and managers of requests and bookings),
-- stored as the inbox's other messages are: the message and the recipient's Message_Assign row.
INSERT INTO Messages (MultiId, MessageTitle, HtmlContent, MessageLink, Parent_Id, CreateId, CreateDate)
SELECT MultiId, @Title, @Body, @MessageLink, NULL, @FromMultiUserId, @Now
FROM MultiUsers WHERE MultiUserId = @FromMultiUserId;
INSERT INTO Message_Assign (MessageId, MultiUserId) VALUES (last_insert_rowid(), @ToMultiUserId);
SELECT max(MessageId) AS MessageId FROM Messages WHERE CreateId = @FromMultiUserId;
