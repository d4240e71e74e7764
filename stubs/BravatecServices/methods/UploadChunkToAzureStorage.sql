-- reply: value
-- One part (base64) of a file being uploaded under its full name to a container; CompleteUploadToAzureStorage puts the parts together.
INSERT OR REPLACE INTO Upload_Chunks (Container, File_Name, ChunkNo, Bytes) VALUES (@Container, @FileName, @ChunkNo, @BytesBase64String);
SELECT 'Success';
