-- reply: value
-- The address at which a stored file (container and file name) can be fetched, in the storage's own form: the file's path
-- and the access query (read access until se, signed).
SELECT @BaseUrl || '/blob/' || @ContainerName || '/' || replace(@FileName, ' ', '%20')
	|| '?sp=r&se=' || replace(@SessionExpires, ':', '%3A') || '&sig=' || storage_signature(@ContainerName, @FileName, @SessionExpires) AS Url;
