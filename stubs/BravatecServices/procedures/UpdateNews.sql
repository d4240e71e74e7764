-- Publishes a news article of the session user's organisation (Id null: a new one) or changes one (Active 0 removes it);
-- only those who may post may (as the news page offers "Start an Article"). Image, video and audio content is the file's name in the news container
-- (its address, as the news list hands it out, is taken back to the name). Answers the article's id, or nothing when refused.
INSERT INTO News (NewsId, MultiId, NewsTitle, NewsType, NewsContent, Caption, Author, Active, AllowComments, CreateId, CreateDate)
SELECT @Id, mu.MultiId, @NewsTitle, coalesce(@NewsType, 'Text'),
	CASE WHEN @NewsType IN ('Image', 'Video', 'Audio') THEN replace(@NewsContent, @BaseUrl || '/blob/news/', '') ELSE @NewsContent END,
	@Caption, mu.Firstname || ' ' || mu.Surname, coalesce(@Active, 1), coalesce(@AllowComments, 1), mu.MultiUserId, @Now
FROM UserSessions s
JOIN MultiUsers mu ON mu.MultiUserId = s.MultiUserId
WHERE s.Session_Guid = @Session
	-- admins and, when the organisation has key-658 links (object table 1), the organisation, users, sites, positions or divisions they name, else everyone
	AND (mu.Admin = 1 OR NOT EXISTS (SELECT 1 FROM Generic_Link l WHERE l.Object_Id = mu.MultiId AND l.Object_Generic_Configuration_Table_Id = 1 AND l.Generic_Configuration_Key_Id = 658)
		OR EXISTS (SELECT 1 FROM Generic_Link l WHERE l.Object_Id = mu.MultiId AND l.Object_Generic_Configuration_Table_Id = 1 AND l.Generic_Configuration_Key_Id = 658
			AND ((l.Link_Generic_Configuration_Table_Id = 1 AND l.Link_Id = mu.MultiId) OR (l.Link_Generic_Configuration_Table_Id = 2 AND l.Link_Id = mu.MultiUserId)
				OR (l.Link_Generic_Configuration_Table_Id = 50 AND l.Link_Id = mu.SiteId) OR (l.Link_Generic_Configuration_Table_Id = 43 AND l.Link_Id = mu.PositionId)
				OR (l.Link_Generic_Configuration_Table_Id = 86 AND l.Link_Id = mu.DivisionId))))
	AND (@Id IS NULL OR EXISTS (SELECT 1 FROM News n WHERE n.NewsId = @Id AND n.MultiId = mu.MultiId))
ON CONFLICT (NewsId) DO UPDATE SET NewsTitle = excluded.NewsTitle, NewsType = excluded.NewsType, NewsContent = excluded.NewsContent,
	Caption = excluded.Caption, Active = excluded.Active, AllowComments = excluded.AllowComments;
SELECT NewsId AS NewId FROM News WHERE changes() = 1 AND NewsId = coalesce(@Id, last_insert_rowid());
-- A new article keeps the users it was posted for (MultiUserIds, an id list; none: everyone).
INSERT INTO News_Recipients (NewsId, MultiUserId)
SELECT (SELECT max(NewsId) FROM News), value FROM json_each(coalesce(@MultiUserIds, '[]')) WHERE @Id IS NULL AND changes() = 1;
