-- Removes a post (Id), when the session user wrote it or reviews posts of the author's organisation.
UPDATE User_Uploads SET Archived = 1
WHERE Id = @Id
	AND EXISTS (SELECT 1 FROM UserSessions s JOIN MultiUsers a ON a.MultiUserId = User_Uploads.MultiUserId
		WHERE s.Session_Guid = @Session AND (s.MultiUserId = a.MultiUserId
			OR s.MultiUserId IN (SELECT r.MultiUserId FROM Social_Learning_Reviewers r WHERE r.MultiId = a.MultiId)));
SELECT Id FROM User_Uploads WHERE Id = @Id AND changes() = 1;
