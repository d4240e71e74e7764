-- Who liked (Dislike 0) or disliked (Dislike 1) a post, with their latest profile picture id (0 when none).
SELECT l.Guid AS GUID, m.MultiUserId, m.Firstname, m.Surname,
	coalesce((SELECT max(g.Id) FROM Generic_Configuration g WHERE g.Parent_Id = m.MultiUserId AND g.Generic_Configuration_Table_Id = 2
		AND g.Generic_Configuration_Key_Id = 167), 0) AS Author_Profile_Pic_Id
FROM User_Upload_Likes l
JOIN MultiUsers m ON m.MultiUserId = l.MultiUserId
WHERE l.UserUploadId = @UserUploadId AND (CASE WHEN @Dislike = 1 THEN l.Dislike ELSE l."Like" END) = 1
ORDER BY m.Surname, m.Firstname;
