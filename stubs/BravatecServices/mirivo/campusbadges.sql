-- The campus badges a user has earned.
SELECT g.Id, g.Value AS Description
FROM Campus_Badges_Earned e
JOIN Generic_Configuration g ON g.Id = e.BadgeId
WHERE e.MultiUserId = @MultiUserId
ORDER BY e.Earned_Date;
