-- Adds the user's (Amend_Id) comment on a post, or changes their comment Id when given; returns its id.
-- Amend_Date equals Create_Date until the comment is changed (the app shows "Last Edited" when they differ).
UPDATE User_Upload_Comments SET Comment = @Comment, Active = coalesce(@Active, 1), Amend_Id = @Amend_Id, Amend_Date = @Now
WHERE Id = @Id AND Create_Id = @Amend_Id;
INSERT INTO User_Upload_Comments (UserUploadId, Comment, Active, Create_Id, Create_Date, Amend_Id, Amend_Date)
SELECT @UserUploadId, @Comment, coalesce(@Active, 1), @Amend_Id, @Now, @Amend_Id, @Now
WHERE @Id IS NULL;
SELECT CASE WHEN @Id IS NULL THEN last_insert_rowid() ELSE Id END AS Id
FROM User_Upload_Comments WHERE Id = coalesce(@Id, last_insert_rowid());
