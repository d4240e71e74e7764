-- The id of the user's latest profile picture (configuration table 2, key 167, made when an upload starts); no row when there is none.
SELECT Id
FROM Generic_Configuration
WHERE Parent_Id = @MultiUserId AND Generic_Configuration_Table_Id = 2 AND Generic_Configuration_Key_Id = 167
ORDER BY Id DESC
LIMIT 1;
