-- The evidence documents (link table 74) uploaded against a user's sign-offs (object table 76).
SELECT gl.Id, gl.Object_Id, gl.Object_Generic_Configuration_Table_Id, gl.Link_Id, gl.Link_Generic_Configuration_Table_Id,
	gl.Generic_Configuration_Key_Id, gl.Link_Description, gl.Link_Additional, gl.Create_Id, gl.Create_Date, gl.Amend_Id
FROM Generic_Link gl
JOIN Authorisation_Assigns aa ON aa.AuthorisationAssignId = gl.Object_Id
WHERE gl.Object_Generic_Configuration_Table_Id = 76 AND aa.MultiUserId = @MultiUserId
ORDER BY gl.Id;
