-- The values already used in the training records of the user's organisation, to suggest while typing:
-- Type_Id 1 Description, 2 Outcome, 3 Supplier, 4 Department, 5 Location.
WITH org AS (
	SELECT t.* FROM TrainingRecords t
	JOIN MultiUsers mu ON mu.MultiUserId = t.MultiUserId
	WHERE mu.MultiId = (SELECT MultiId FROM MultiUsers WHERE MultiUserId = @MultiUserId)
)
SELECT DISTINCT Value, Type_Id FROM (
	SELECT Description AS Value, 1 AS Type_Id FROM org
	UNION SELECT Outcome, 2 FROM org
	UNION SELECT Supplier, 3 FROM org
	UNION SELECT Department, 4 FROM org
	UNION SELECT Location, 5 FROM org
)
WHERE Value IS NOT NULL AND Value <> ''
ORDER BY Type_Id, Value;
