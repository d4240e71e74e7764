-- A reviewer (CheckedById) of the author's organisation approves a pending post: it goes live. Anyone else changes nothing.
UPDATE User_Uploads SET Approved = 1, Rejected = 0, CheckedById = @CheckedById, CheckedDate = @Now
WHERE Id = @UserUploadId AND Approved = 0 AND Rejected = 0 AND Archived = 0
	AND EXISTS (SELECT 1 FROM Social_Learning_Reviewers r JOIN MultiUsers a ON a.MultiUserId = User_Uploads.MultiUserId
		WHERE r.MultiUserId = @CheckedById AND r.MultiId = a.MultiId);
SELECT Id FROM User_Uploads WHERE Id = @UserUploadId AND changes() = 1;
