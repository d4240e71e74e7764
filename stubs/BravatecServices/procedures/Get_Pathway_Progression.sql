-- The messages of a pathway (Object_Id of table 108) that a user's progress (Percentage_Complete) has reached, the highest last.
SELECT Id, Title, Information, Icon_Id, Active
FROM Pathway_Progression
WHERE Object_Id = @Object_Id AND Generic_Configuration_Table_Id = coalesce(@Generic_Configuration_Table_Id, 108)
	AND Percentage <= coalesce(@Percentage_Complete, 0)
ORDER BY Percentage, Id;
