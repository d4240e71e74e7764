-- The recipients of a message (or one assignment by Id), with their names.
SELECT a.MessageAssignId, a.MessageId, a.MultiUserId, mu.Firstname AS FirstName, mu.Surname, a.Archived
FROM Message_Assign a
JOIN MultiUsers mu ON mu.MultiUserId = a.MultiUserId
WHERE (@Id IS NULL OR a.MessageAssignId = @Id) AND (@MessageId IS NULL OR a.MessageId = @MessageId)
ORDER BY a.MessageAssignId;
