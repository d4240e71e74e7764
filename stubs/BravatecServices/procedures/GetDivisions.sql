-- The divisions of an organisation.
SELECT DivisionId, MultiId, Description
FROM Divisions
WHERE MultiId = @MultiId
ORDER BY Description;
