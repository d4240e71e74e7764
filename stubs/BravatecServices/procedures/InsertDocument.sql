-- Records a document added to an item; its file is uploaded afterwards as documents/<NewId>_<FileName>.
INSERT INTO Documents (MultiUserId, ItemId, DocumentType, FileName, Active, CreateId, UploadDate)
VALUES (@MultiUserId, @ItemId, @DocumentType, @FileName, coalesce(@Active, 1), @CreateId, @Now);
SELECT last_insert_rowid() AS NewId;
