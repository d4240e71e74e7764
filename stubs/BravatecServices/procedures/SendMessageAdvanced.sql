-- Sends a message to the users, positions, sites, divisions and roles given (comma-separated ids) and, when asked,
-- to everyone below the sender; the sender is never a recipient. Body is the compose page's XAML section: its runs
-- become the message's HTML. Returns the new message and how many received it (0: nothing was sent).
CREATE TEMP TABLE IF NOT EXISTS temp.NewMessageRecipients (MultiUserId INTEGER PRIMARY KEY);
DELETE FROM temp.NewMessageRecipients;
INSERT OR IGNORE INTO temp.NewMessageRecipients (MultiUserId)
SELECT mu.MultiUserId
FROM MultiUsers mu
JOIN MultiUsers sender ON sender.MultiUserId = @FromMultiUserId AND sender.MultiId = mu.MultiId
WHERE mu.Active = 1 AND mu.MultiUserId <> @FromMultiUserId
	AND (mu.MultiUserId IN (SELECT value FROM json_each('[' || coalesce(@ToMultiUserIds, '') || ']'))
		OR mu.PositionId IN (SELECT value FROM json_each('[' || coalesce(@ToPositionIds, '') || ']'))
		OR mu.SiteId IN (SELECT value FROM json_each('[' || coalesce(@ToSiteIds, '') || ']'))
		OR mu.DivisionId IN (SELECT value FROM json_each('[' || coalesce(@ToDivisionIds, '') || ']'))
		OR mu.MultiUserId IN (SELECT r.MultiUserId FROM MultiUser_Roles r WHERE r.RoleId IN (SELECT value FROM json_each('[' || coalesce(@ToRoleIds, '') || ']')))
		OR (coalesce(@SendToAllDescendants, 0) > 0 AND mu.SiteId IN (
			WITH RECURSIVE managed(SiteId) AS (
				SELECT SiteId FROM Sites WHERE Manager_MultiUserId = @FromMultiUserId
				UNION
				SELECT s.SiteId FROM Sites s JOIN managed m ON s.Parent_SiteId = m.SiteId)
			SELECT SiteId FROM managed)));
INSERT INTO Messages (MultiId, MessageTitle, HtmlContent, MessageLink, Parent_Id, CreateId, CreateDate)
SELECT sender.MultiId, @Title,
	CASE WHEN instr(@Body, '<Run>') > 0 AND instr(@Body, '</Paragraph>') > 0
		THEN '<p>' || replace(replace(substr(@Body, instr(@Body, '<Run>') + 5, instr(@Body, '</Paragraph>') - instr(@Body, '<Run>') - 11),
			'</Run><LineBreak/><Run>', '<br/>'), '</Run>', '') || '</p>'
		ELSE @Body END,
	@MessageLink, @Parent_Id, @FromMultiUserId, @Now
FROM MultiUsers sender
WHERE sender.MultiUserId = @FromMultiUserId AND EXISTS (SELECT 1 FROM temp.NewMessageRecipients);
INSERT INTO Message_Assign (MessageId, MultiUserId)
SELECT (SELECT max(MessageId) FROM Messages WHERE CreateId = @FromMultiUserId), MultiUserId FROM temp.NewMessageRecipients;
SELECT CASE WHEN count(*) > 0 THEN (SELECT max(MessageId) FROM Messages WHERE CreateId = @FromMultiUserId) ELSE 0 END AS MessageId,
	count(*) AS TotalRecipients
FROM temp.NewMessageRecipients;
