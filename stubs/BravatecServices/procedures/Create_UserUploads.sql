-- Changes the title, description, category and tags of a post (Id), when the session user wrote it or reviews posts of
-- the author's organisation; its review state stays as it is.
UPDATE User_Uploads SET Title = @Title, Description = @Description, Category = coalesce(@Category, Category), Tags = @Tags
WHERE Id = @Id
	AND EXISTS (SELECT 1 FROM UserSessions s JOIN MultiUsers a ON a.MultiUserId = User_Uploads.MultiUserId
		WHERE s.Session_Guid = @Session AND (s.MultiUserId = a.MultiUserId
			OR s.MultiUserId IN (SELECT r.MultiUserId FROM Social_Learning_Reviewers r WHERE r.MultiId = a.MultiId)));
SELECT Id FROM User_Uploads WHERE Id = @Id AND changes() = 1;
