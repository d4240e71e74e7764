-- reply: value
-- One part (base64) of a file being uploaded to a container for a record (Id); EndDocumentUpload puts the parts together.
INSERT OR REPLACE INTO Upload_Parts (Container, Id, ChunkNo, Base64) VALUES (@Container, @Id, @ChunkNo, @BytesBase64String);
SELECT 'Success';
