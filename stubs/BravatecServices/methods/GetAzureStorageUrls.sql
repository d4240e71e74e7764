-- The addresses at which stored files (a container and a list of file names) can be fetched: Key the file name, Value the address.
SELECT value AS Key, @BaseUrl || '/blob/' || @ContainerName || '/' || replace(value, ' ', '%20') AS Value
FROM json_each(coalesce(@FileNames, '[]'));
