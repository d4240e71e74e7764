-- reply: value
-- Records that the user opened a resource.
INSERT INTO Resource_Views (MultiUserId, ResourceId, Viewed_Date)
SELECT @MultiUserId, ResourceId, @Now FROM Resources WHERE ResourceId = @ResourceId;
SELECT CASE WHEN changes() = 1 THEN 'OK' ELSE 'Resource not found' END AS Value;
