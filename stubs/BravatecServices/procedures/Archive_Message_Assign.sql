-- Deletes messages (MessageId, or the ids in MessageIdList) from a user's boxes: archived in the inbox, and in the sent box when they wrote it.
UPDATE Message_Assign SET Archived = 1
WHERE MultiUserId = @MultiUserId
	AND (MessageId = @MessageId OR MessageId IN (SELECT value FROM json_each(coalesce(@MessageIdList, '[]'))));
UPDATE Messages SET Sender_Archived = 1
WHERE CreateId = @MultiUserId
	AND (MessageId = @MessageId OR MessageId IN (SELECT value FROM json_each(coalesce(@MessageIdList, '[]'))));
SELECT changes() AS Value;
