-- The checklist items with one of the ids or in one of the groups given (id lists).
SELECT AuthorisationId
FROM Authorisation_Items
WHERE AuthorisationId IN (SELECT value FROM json_each(coalesce(@AuthorisationId, '[]')))
	OR AuthorisationGroupId IN (SELECT value FROM json_each(coalesce(@AuthorisationGroupId, '[]')))
ORDER BY AuthorisationId;
