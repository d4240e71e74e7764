-- The folders of all groups of a pathway (Parent_Id: the folder they sit in, none for a group's root folders).
SELECT f.Id, f.Parent_Id, f.Pathway_Group_Id, f.Icon_Id, f.Description
FROM Pathway_Folders f
JOIN Pathway_Groups g ON g.Pathway_Group_Id = f.Pathway_Group_Id
WHERE g.Pathway_Id = @Pathway_Id
ORDER BY g.Order_Index, f.Order_Index, f.Id;
