-- reply: dataset
-- One page of a user's activity feed, newest first, then the summary row (Id 0) with the counts.
SELECT * FROM (
	SELECT UTC_Create_Date, Path, Text, Detail, Action, Id, Seen, Acknowledged,
		NULL AS Total_Count, NULL AS Unseen_Count, NULL AS UnAcknowledged_Count
	FROM ActivityCentre_Feed
	WHERE User_Id = @User_Id AND User_Type_Id = @User_Type_Id
	ORDER BY UTC_Create_Date DESC, Id DESC
	LIMIT @Page_Size OFFSET (@Page - 1) * @Page_Size
)
UNION ALL
SELECT NULL, NULL, NULL, NULL, NULL, 0, NULL, NULL,
	count(*), coalesce(sum(Seen = 0), 0), coalesce(sum(Acknowledged = 0), 0)
FROM ActivityCentre_Feed
WHERE User_Id = @User_Id AND User_Type_Id = @User_Type_Id;
