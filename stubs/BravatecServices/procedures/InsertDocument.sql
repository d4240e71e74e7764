-- A document a user is about to upload; its file follows in parts (UploadFilePart, then EndDocumentUpload).
INSERT INTO Documents (MultiUserId, DocumentType, FileName, ItemId, Active, CreateId, CreateDate)
VALUES (@MultiUserId, @DocumentType, @FileName, @ItemId, coalesce(@Active, 1), @CreateId, @Now);
SELECT last_insert_rowid() AS NewId;
