-- Unlocks the achievements of the user's organisation whose measure of what the user did reaches its target, gives
-- their Value as points of the achievement (table 131) earned by the user, and returns the ones not yet announced.
-- Measures: gifts_given (Miles gifts the user gave), quiz_rounds (quiz rounds the user played), miles_earned (points
-- the user earned), courses_passed.
WITH Done AS (
	SELECT a.Id,
		CASE a.Measure
			WHEN 'gifts_given' THEN (SELECT count(*) FROM Generic_League_Point p WHERE p.Create_Id = mu.MultiUserId
				AND p.Generic_Configuration_Table_Id = 47)
			WHEN 'quiz_rounds' THEN (SELECT count(*) FROM Generic_Link l WHERE l.Generic_Configuration_Key_Id = 1060
				AND l.Object_Generic_Configuration_Table_Id = 118 AND l.Create_Id = mu.MultiUserId)
			WHEN 'miles_earned' THEN (SELECT coalesce(sum(p.Value), 0) FROM Generic_League_Point_Earner e
				JOIN Generic_League_Point p ON p.Id = e.Point_Id
				WHERE e.Generic_Configuration_Table_Id = 2 AND e.Parent_Id = mu.MultiUserId AND p.Value > 0)
			WHEN 'courses_passed' THEN (SELECT count(*) FROM Course_Results c WHERE c.MultiUserId = mu.MultiUserId AND c.Status = 'Passed')
			ELSE 0 END AS Amount,
		a.Target
	FROM Generic_Achievement a
	JOIN MultiUsers mu ON mu.MultiId = a.MultiId AND mu.MultiUserId = @MultiUserId
	WHERE a.Active = 1
		AND NOT EXISTS (SELECT 1 FROM Generic_Achievement_Earned x WHERE x.Achievement_Id = a.Id AND x.MultiUserId = mu.MultiUserId)
)
INSERT INTO Generic_Achievement_Earned (Achievement_Id, MultiUserId, Announced, Create_Date)
SELECT Id, @MultiUserId, 0, @Now FROM Done WHERE Amount >= Target;

INSERT INTO Generic_League_Point (MultiId, Parent_Id, Generic_Configuration_Table_Id, Value, Notes, Create_Id, Create_Date)
SELECT a.MultiId, a.Id, 131, a.Value, a.Name, @MultiUserId, @Now
FROM Generic_Achievement_Earned x
JOIN Generic_Achievement a ON a.Id = x.Achievement_Id
WHERE x.MultiUserId = @MultiUserId AND x.Announced = 0 AND a.Value <> 0;

INSERT INTO Generic_League_Point_Earner (Point_Id, Parent_Id, Generic_Configuration_Table_Id, Create_Id, Create_Date)
SELECT p.Id, @MultiUserId, 2, @MultiUserId, @Now
FROM Generic_League_Point p
WHERE p.Generic_Configuration_Table_Id = 131 AND p.Create_Id = @MultiUserId
	AND NOT EXISTS (SELECT 1 FROM Generic_League_Point_Earner e WHERE e.Point_Id = p.Id);

SELECT a.Id, a.Name, a.Description, a.Value, a.CDN_Icon_Address, 1 AS Achieved
FROM Generic_Achievement_Earned x
JOIN Generic_Achievement a ON a.Id = x.Achievement_Id
WHERE x.MultiUserId = @MultiUserId AND x.Announced = 0
ORDER BY a.Id;

UPDATE Generic_Achievement_Earned SET Announced = 1 WHERE MultiUserId = @MultiUserId AND Announced = 0;
