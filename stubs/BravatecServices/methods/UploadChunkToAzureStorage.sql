-- reply: value
-- One chunk (base64) of a file being uploaded to a container under its file name; CompleteUploadToAzureStorage puts the chunks together.
INSERT OR REPLACE INTO Upload_Chunks (Container, File_Name, ChunkNo, Bytes) VALUES (@Container, @FileName, @ChunkNo, @BytesBase64String);
SELECT 'Success';
