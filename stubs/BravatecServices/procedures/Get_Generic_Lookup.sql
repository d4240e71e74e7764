-- Lookup rows of a configuration table and key (the organisation's campus badges: table 1, key 1420), filtered by whichever parameters are given.
SELECT Create_Date, Amend_Date, Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id,
	Create_Id, Amend_Id, ReferenceId, Value, Description, Value AS BadgeName, Description AS BadgeDesc
FROM Generic_Configuration
WHERE (@Id IS NULL OR Id = @Id)
	AND (@Parent_Id IS NULL OR Parent_Id = @Parent_Id)
	AND (@Generic_Configuration_Table_Id IS NULL OR Generic_Configuration_Table_Id = @Generic_Configuration_Table_Id)
	AND (@Generic_Configuration_Key_Id IS NULL OR Generic_Configuration_Key_Id = @Generic_Configuration_Key_Id)
ORDER BY Id;
