-- Which of the given users belong to which of the given groups (a group is a configuration row of table 17; a member
-- is linked to it as a user, table 2).
SELECT Object_Id AS User_Group_Id, Link_Id AS User_Id
FROM Generic_Link
WHERE Object_Generic_Configuration_Table_Id = 17 AND Link_Generic_Configuration_Table_Id = 2
	AND Link_Id IN (SELECT value FROM json_each(@User_Id))
	AND Object_Id IN (SELECT value FROM json_each(@Group_Id))
ORDER BY Id;
