-- One page of a user's messages, newest first: the inbox (messages sent to the user and not archived by them) or the sent box
-- (messages the user wrote and has not archived), optionally only those whose title or text holds Search_Term.
-- Recipients lists the recipients' names; HasRead is whether the user has opened it (always 1 in the sent box). A reply or
-- forward's HTML holds its own text (Reply_Level_0) and then each message it answers, from whom (Reply_Level_1, 2...).
SELECT m.MessageId, m.MultiId, m.MessageTitle,
	CASE WHEN m.Parent_Id IS NULL THEN m.HtmlContent ELSE '<div class="Reply_Level_0">' || coalesce(m.HtmlContent, '') || '</div>' ||
		coalesce((WITH RECURSIVE chain(MessageId, Parent_Id, Level) AS (
			SELECT o.MessageId, o.Parent_Id, 1 FROM Messages o WHERE o.MessageId = m.Parent_Id
			UNION ALL
			SELECT o.MessageId, o.Parent_Id, chain.Level + 1 FROM chain JOIN Messages o ON o.MessageId = chain.Parent_Id)
		SELECT group_concat('<div class="Reply_Level_' || Level || '"><div class="Reply_From">' || From_Name || '</div>' || coalesce(HtmlContent, '') || '</div>', '')
		FROM (SELECT chain.Level, trim(coalesce(f.Firstname, '') || ' ' || coalesce(f.Surname, '')) AS From_Name, o.HtmlContent
			FROM chain JOIN Messages o ON o.MessageId = chain.MessageId LEFT JOIN MultiUsers f ON f.MultiUserId = o.CreateId ORDER BY chain.Level)), '')
	END AS HtmlContent, m.MessageLink, m.Active, m.CreateId, m.CreateDate,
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
