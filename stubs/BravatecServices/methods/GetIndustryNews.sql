-- session: none
-- reply: array
-- json: Tags, ImageUrls
-- One page of the application's industry news, newest first.
SELECT n.Title, n.Content, n.Tags,
	(SELECT json_group_array(@BaseUrl || '/blob/news/' || replace(value, ' ', '%20')) FROM json_each(n.Image_Files)) AS ImageUrls,
	n.Create_Date, @BaseUrl || '/news/' || n.Id AS Url
FROM Industry_News n
WHERE n.ApplicationId = @ApplicationId
ORDER BY n.Create_Date DESC, n.Id DESC
LIMIT @PageSize OFFSET (@Page - 1) * @PageSize;
