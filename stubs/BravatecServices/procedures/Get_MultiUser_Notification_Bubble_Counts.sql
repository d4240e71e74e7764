-- The notification bubbles of the menu: per tile (Description, each area the activity feed knows), the user's unseen
-- activity items, zero included (a zero clears the tile's bubble).
SELECT a.Area AS Description, count(f.Id) AS Counted
FROM (SELECT DISTINCT Area FROM ActivityCentre_Feed WHERE Area IS NOT NULL) a
LEFT JOIN ActivityCentre_Feed f ON f.Area = a.Area AND f.User_Id = @MultiUserId AND f.User_Type_Id = 2 AND f.Seen = 0
GROUP BY a.Area
ORDER BY a.Area;
