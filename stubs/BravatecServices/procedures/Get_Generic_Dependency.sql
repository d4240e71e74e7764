-- What the objects asked for ({Object_Id, Type_Id}: a pathway folder is table 87, an item table 88) depend on.
SELECT d.Id, d.Object_Id, d.Object_Generic_Configuration_Table_Id, d.Dependency_Generic_Configuration_Table_Id, d.Dependency_Value
FROM Generic_Dependency d
WHERE (@Id IS NULL OR d.Id = @Id)
	AND EXISTS (SELECT 1 FROM json_each(coalesce(@Object_Type_Id_List, '[]')) o
		WHERE json_extract(o.value, '$.Object_Id') = d.Object_Id AND json_extract(o.value, '$.Type_Id') = d.Object_Generic_Configuration_Table_Id)
ORDER BY d.Id;
