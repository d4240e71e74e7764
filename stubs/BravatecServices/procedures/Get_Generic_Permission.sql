-- What a user is permitted to see of one type. TypeId 5: the video playlists of the user's organisation.
SELECT p.Id, p.Title, p.Parent_Id, p.DisplayOrder, p.ThumbnailResourceId
FROM MultiUsers mu
JOIN Playlists p ON p.MultiId = mu.MultiId
WHERE mu.MultiUserId = @MultiUserId AND @TypeId = 5
ORDER BY p.DisplayOrder, p.Title;
