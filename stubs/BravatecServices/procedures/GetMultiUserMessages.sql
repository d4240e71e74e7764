-- One page of a user's messages, newest first: the inbox (messages sent to the user and not archived by them) or the sent box
-- (messages the user wrote and has not archived), optionally only those whose title or text holds Search_Term.
-- Recipients lists the recipients' names; HasRead is whether the user has opened it (always 1 in the sent box).
SELECT m.MessageId, m.MultiId, m.MessageTitle, m.HtmlContent, m.MessageLink, m.Active, m.CreateId, m.CreateDate,
	trim(coalesce(c.Firstname, '') || ' ' || coalesce(c.Surname, '')) AS Creator,
	CASE WHEN @Inbox = 1 THEN a.HasRead ELSE 1 END AS HasRead,
	CASE WHEN @IncludeRecipientString = 1 THEN
		(SELECT group_concat(trim(coalesce(r.Firstname, '') || ' ' || coalesce(r.Surname, '')), ', ')
		FROM Message_Assign ra JOIN MultiUsers r ON r.MultiUserId = ra.MultiUserId WHERE ra.MessageId = m.MessageId)
	END AS Recipients
FROM Messages m
LEFT JOIN Message_Assign a ON a.MessageId = m.MessageId AND a.MultiUserId = @MultiUserId
LEFT JOIN MultiUsers c ON c.MultiUserId = m.CreateId
WHERE m.MultiId = @MultiId AND m.Active = 1
	AND ((@Inbox = 1 AND a.MessageAssignId IS NOT NULL AND a.Archived = 0)
		OR (@Sent = 1 AND m.CreateId = @MultiUserId AND m.Sender_Archived = 0))
	AND (@Search_Term IS NULL OR @Search_Term = '' OR m.MessageTitle LIKE '%' || @Search_Term || '%' OR m.HtmlContent LIKE '%' || @Search_Term || '%')
ORDER BY m.CreateDate DESC, m.MessageId DESC
LIMIT coalesce(@PageSize, 20) OFFSET (coalesce(@CurrentPage, 1) - 1) * coalesce(@PageSize, 20);
