-- Links two records of configuration tables; a link to a document (table 74) takes the document's file name and type.
INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id,
	Generic_Configuration_Key_Id, Link_Description, Link_Additional, Create_Id, Create_Date, Amend_Id)
SELECT @Object_Id, @Object_Generic_Configuration_Table_Id, @Link_Id, @Link_Generic_Configuration_Table_Id, @Generic_Configuration_Key_Id,
	coalesce(@Link_Description, d.FileName), coalesce(@Link_Additional, d.DocumentType), coalesce(@Amend_Id, 0), @Now, coalesce(@Amend_Id, 0)
FROM (SELECT 1) LEFT JOIN Documents d ON @Link_Generic_Configuration_Table_Id = 74 AND d.DocumentId = @Link_Id;
SELECT last_insert_rowid() AS Id;
