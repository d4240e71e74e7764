-- The checklist items with one of the ids or in one of the groups given (id lists) or in a group below one of them.
WITH RECURSIVE groups(AuthorisationGroupId) AS (
	SELECT value FROM json_each(coalesce(@AuthorisationGroupId, '[]'))
	UNION
	SELECT g.AuthorisationGroupId FROM Authorisation_Groups g JOIN groups p ON g.ParentGroupId = p.AuthorisationGroupId
)
SELECT AuthorisationId
FROM Authorisation_Items
WHERE AuthorisationId IN (SELECT value FROM json_each(coalesce(@AuthorisationId, '[]')))
	OR AuthorisationGroupId IN (SELECT AuthorisationGroupId FROM groups)
ORDER BY AuthorisationId;
