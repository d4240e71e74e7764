-- reply: value
-- The address at which a stored file (container and file name) can be fetched.
SELECT @BaseUrl || '/blob/' || @ContainerName || '/' || replace(@FileName, ' ', '%20') AS Url;
