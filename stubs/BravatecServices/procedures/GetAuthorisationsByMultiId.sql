-- The sign-off checklist items of an organisation.
SELECT ai.AuthorisationId
FROM Authorisation_Items ai
JOIN Authorisation_Groups ag ON ag.AuthorisationGroupId = ai.AuthorisationGroupId
WHERE ag.MultiId = @MultiId
ORDER BY ai.AuthorisationId;
