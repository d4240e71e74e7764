-- The configuration of one parent (organisation, position, user...) in one configuration table.
SELECT Create_Date, Amend_Date, Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id,
	Create_Id, Amend_Id, ReferenceId, Value, Description
FROM Generic_Configuration
WHERE Parent_Id = @Parent_Id
	AND Generic_Configuration_Table_Id = @Table_Id
	AND (@Key_Id IS NULL OR Generic_Configuration_Key_Id = @Key_Id)
ORDER BY Id;
