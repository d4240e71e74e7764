-- The notification bubbles of the menu: per tile (Description), the user's unseen activity items.
SELECT Area AS Description, count(*) AS Counted
FROM ActivityCentre_Feed
WHERE User_Id = @MultiUserId AND User_Type_Id = 2 AND Seen = 0 AND Area IS NOT NULL
GROUP BY Area
ORDER BY Area;
