-- The organisation's checklist items that need evidence uploaded (configuration table 45 key 456; Parent_Id = AuthorisationId).
SELECT gc.Create_Date, gc.Amend_Date, gc.Id, gc.Parent_Id, gc.Generic_Configuration_Table_Id, gc.Generic_Configuration_Key_Id,
	gc.Create_Id, gc.Amend_Id, gc.ReferenceId, gc.Value, gc.Description
FROM Generic_Configuration gc
JOIN Authorisation_Items ai ON ai.AuthorisationId = gc.Parent_Id
JOIN Authorisation_Groups ag ON ag.AuthorisationGroupId = ai.AuthorisationGroupId
WHERE gc.Generic_Configuration_Table_Id = 45 AND gc.Generic_Configuration_Key_Id = 456 AND gc.Value = '1' AND ag.MultiId = @MultiId
ORDER BY gc.Id;
