-- The active career pathways of an organisation (Id 0: all of them, else that one).
SELECT Id, Description
FROM Pathways
WHERE Active = 1 AND MultiId = @MultiId AND (coalesce(@Id, 0) = 0 OR Id = @Id)
ORDER BY Description;
