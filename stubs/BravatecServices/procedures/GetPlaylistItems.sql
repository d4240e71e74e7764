-- The active videos of a playlist in order.
SELECT r.ResourceId, r.ThumbnailResourceId, r.FileName AS ResourceFileName, r.ResourceType, r.Description AS Title,
	0 AS UserUploadId, i.DisplayOrder
FROM Playlist_Items i
JOIN Resources r ON r.ResourceId = i.ResourceId AND r.Active = 1
WHERE i.PlaylistId = @PlaylistId
ORDER BY i.DisplayOrder;
