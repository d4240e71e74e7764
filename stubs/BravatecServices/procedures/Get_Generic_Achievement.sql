-- The achievements of the user's organisation, Achieved 1 for those the user has unlocked.
SELECT a.Id, a.Name, a.Description, a.Value, a.CDN_Icon_Address,
	CASE WHEN EXISTS (SELECT 1 FROM Generic_Achievement_Earned x WHERE x.Achievement_Id = a.Id AND x.MultiUserId = mu.MultiUserId)
		THEN 1 ELSE 0 END AS Achieved
FROM Generic_Achievement a
JOIN MultiUsers mu ON mu.MultiId = a.MultiId AND mu.MultiUserId = @MultiUserId
WHERE a.Active = 1
ORDER BY a.Id;
