-- The groups of a pathway and whether the user belongs to each.
SELECT g.Pathway_Group_Id, g.Description,
	EXISTS (SELECT 1 FROM Pathway_Group_Members m WHERE m.Pathway_Group_Id = g.Pathway_Group_Id AND m.MultiUserId = @MultiUserId) AS Is_Member
FROM Pathway_Groups g
WHERE g.Pathway_Id = @Pathway_Id
ORDER BY g.Order_Index, g.Pathway_Group_Id;
