-- The configuration rows with one key that apply to the session user: those of the user's organisation (table 1),
-- position (table 43) and of the user (table 2). Batch is not used.
SELECT c.Create_Date, c.Amend_Date, c.Id, c.Parent_Id, c.Generic_Configuration_Table_Id, c.Generic_Configuration_Key_Id,
	c.Create_Id, c.Amend_Id, c.ReferenceId, c.Value, c.Description
FROM UserSessions s
JOIN MultiUsers mu ON mu.MultiUserId = s.MultiUserId
JOIN Generic_Configuration c ON c.Generic_Configuration_Key_Id = @KeyId
	AND ((c.Generic_Configuration_Table_Id = 1 AND c.Parent_Id = mu.MultiId)
		OR (c.Generic_Configuration_Table_Id = 43 AND c.Parent_Id = mu.PositionId)
		OR (c.Generic_Configuration_Table_Id = 2 AND c.Parent_Id = mu.MultiUserId))
WHERE s.Session_Guid = @Session
ORDER BY c.Generic_Configuration_Table_Id, c.Id;
