-- The current (latest) terms of the organisation and whether the user has agreed to them; no row: nothing to agree to.
SELECT t.Id, t.Value, t.ResourceId,
	EXISTS (SELECT 1 FROM Terms_Agreed a WHERE a.TermId = t.Id AND a.MultiUserId = @MultiUserId) AS Agreed
FROM Terms t
WHERE t.MultiId = @MultiId
ORDER BY t.Create_Date DESC, t.Id DESC
LIMIT 1;
