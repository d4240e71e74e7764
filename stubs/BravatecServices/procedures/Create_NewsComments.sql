-- Adds a comment to a news item, or (NewsCommentsId given) changes or removes (Active 0) an existing one; returns its id.
UPDATE News_Comments SET Comments = coalesce(@Comments, Comments), Active = coalesce(@Active, Active)
WHERE NewsCommentsId = @NewsCommentsId AND coalesce(@NewsCommentsId, 0) > 0;
INSERT INTO News_Comments (NewsId, MultiUserId, Comments, CommentDate, Active)
SELECT @NewsId, @MultiUserId, @Comments, @Now, coalesce(@Active, 1)
WHERE coalesce(@NewsCommentsId, 0) = 0;
SELECT CASE WHEN coalesce(@NewsCommentsId, 0) > 0 THEN @NewsCommentsId ELSE last_insert_rowid() END AS Id;
