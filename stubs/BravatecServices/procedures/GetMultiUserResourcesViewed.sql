-- The resources a user has opened.
SELECT DISTINCT ResourceId, ObjectId, ObjectGenericConfigurationTableId
FROM Resources_Viewed
WHERE MultiUserId = @MultiUserId;
