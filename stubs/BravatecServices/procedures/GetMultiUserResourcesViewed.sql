-- The resources a user has opened.
SELECT DISTINCT ResourceId, 0 AS ObjectId, 0 AS ObjectGenericConfigurationTableId
FROM Resource_Views
WHERE MultiUserId = @MultiUserId;
