-- reply: value
-- One part (base64) of a file being uploaded straight to a container under its file name; CompleteUploadToAzureStorage
-- puts the parts together.
INSERT OR REPLACE INTO Upload_Chunks (Container, File_Name, ChunkNo, Bytes) VALUES (@Container, @FileName, @ChunkNo, @BytesBase64String);
SELECT 'Success';
