-- A post's likes, dislikes and average star rating (0 when not rated).
SELECT (SELECT count(*) FROM User_Upload_Likes WHERE UserUploadId = @UserUploadId AND "Like" = 1) AS Likes,
	(SELECT count(*) FROM User_Upload_Likes WHERE UserUploadId = @UserUploadId AND Dislike = 1) AS Dislikes,
	coalesce((SELECT round(avg(Rating), 1) FROM User_Upload_Ratings WHERE UserUploadId = @UserUploadId), 0) AS AverageRating;
