-- The resources a user has opened (ObjectId in table 23: the resource).
SELECT DISTINCT ResourceId, ResourceId AS ObjectId, 23 AS ObjectGenericConfigurationTableId
FROM Resource_Views
WHERE MultiUserId = @MultiUserId;
