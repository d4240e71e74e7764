-- The addresses at which stored files (a container and a list of file names) can be fetched: Key the file name, Value the
-- address in the storage's own form (as GetAzureStorageUrl).
SELECT value AS Key, @BaseUrl || '/blob/' || @ContainerName || '/' || replace(value, ' ', '%20')
	|| '?sp=r&se=' || replace(@SessionExpires, ':', '%3A') || '&sig=' || storage_signature(@ContainerName, value, @SessionExpires) AS Value
FROM json_each(coalesce(@FileNames, '[]'));
