-- A message from one user to another (the events pages tell organisers and managers of requests and bookings).
INSERT INTO Event_Messages (FromMultiUserId, ToMultiUserId, Title, Body, MessageLink, Sent_Date)
VALUES (@FromMultiUserId, @ToMultiUserId, @Title, @Body, @MessageLink, @Now);
SELECT last_insert_rowid() AS MessageId;
