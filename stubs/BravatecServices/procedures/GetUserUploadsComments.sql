-- The comments on a post with who wrote them.
SELECT c.Id, c.Comment, c.Active, c.Create_Id, c.Create_Date, c.Amend_Date, m.Firstname || ' ' || m.Surname AS Commenter
FROM User_Upload_Comments c
LEFT JOIN MultiUsers m ON m.MultiUserId = c.Create_Id
WHERE c.UserUploadId = @UserUploadId
ORDER BY c.Create_Date;
