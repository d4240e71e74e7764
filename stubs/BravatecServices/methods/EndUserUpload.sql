-- json: Done
-- reply: value
-- Ends the session user's social learning post: puts the uploaded parts of its file together (each base64 decoded) and stores
-- them as social/<Id>.<FileType>. The post then waits for review, or goes live at once when the author's organisation or
-- position has configuration key 222 set to 1. Answers true, or false when the post is not the session user's.
INSERT OR REPLACE INTO Blobs (Container, File_Name, Content_Type, Content)
SELECT 'social', u.Id || '.' || u.FileType,
	CASE u.FileType WHEN 'png' THEN 'image/png' WHEN 'gif' THEN 'image/gif' WHEN 'mp4' THEN 'video/mp4' WHEN 'mov' THEN 'video/quicktime' ELSE 'image/jpeg' END,
	(SELECT unhex(group_concat(hex(base64_decode(p)), '')) FROM (SELECT Base64 AS p FROM Upload_Parts WHERE Container = 'social' AND Id = @Id ORDER BY ChunkNo))
FROM User_Uploads u JOIN UserSessions s ON s.Session_Guid = @Session AND s.MultiUserId = u.MultiUserId
WHERE u.Id = @Id AND EXISTS (SELECT 1 FROM Upload_Parts WHERE Container = 'social' AND Id = @Id);
DELETE FROM Upload_Parts WHERE Container = 'social' AND Id = @Id;
UPDATE User_Uploads SET UploadEndDate = @Now,
	Approved = EXISTS (SELECT 1 FROM MultiUsers a JOIN Generic_Configuration g ON g.Generic_Configuration_Key_Id = 222 AND g.Value = '1'
		AND ((g.Generic_Configuration_Table_Id = 1 AND g.Parent_Id = a.MultiId) OR (g.Generic_Configuration_Table_Id = 43 AND g.Parent_Id = a.PositionId))
		WHERE a.MultiUserId = User_Uploads.MultiUserId)
WHERE Id = @Id AND UploadEndDate IS NULL
	AND MultiUserId = (SELECT MultiUserId FROM UserSessions WHERE Session_Guid = @Session);
SELECT CASE WHEN EXISTS (SELECT 1 FROM User_Uploads u JOIN UserSessions s ON s.Session_Guid = @Session AND s.MultiUserId = u.MultiUserId
	WHERE u.Id = @Id AND u.UploadEndDate IS NOT NULL) THEN 'true' ELSE 'false' END AS Done;
