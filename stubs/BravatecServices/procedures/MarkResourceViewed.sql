-- reply: value
-- Records that a user opened a resource.
INSERT INTO Resources_Viewed (MultiUserId, ResourceId, Viewed_Date) VALUES (@MultiUserId, @ResourceId, @Now);
SELECT 'Success';
