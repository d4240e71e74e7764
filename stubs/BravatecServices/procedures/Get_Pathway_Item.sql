-- The items of all groups of a pathway: the folder they sit in, their category, what they open (Action, Action_Data)
-- and their icon (Icon_Key: the icon's description).
SELECT i.Id, i.Parent_Id, i.Pathway_Group_Id, i.Pathway_Group_Id AS PathwayGroupId,
	i.Category_Id, i.Category_Id AS CategoryId, i.Category_Id AS PathwayCategoryId, i.Category_Id AS Pathway_Category_Id,
	i.Order_Index, i.Order_Index AS DisplayOrder, i.GroupOrder, i.Icon_Id, ic.Description AS Icon_Key,
	i.Description, i.Action, i.Action_Data, i.Action_Data_2,
	CASE WHEN i.Action IN ('Elearning', 'Custom Elearning') THEN coalesce((SELECT p.CustomCourseId FROM Products p WHERE CAST(p.ProductId AS TEXT) = i.Action_Data), 0) ELSE 0 END AS CustomCourseId
FROM Pathway_Items i
JOIN Pathway_Groups g ON g.Pathway_Group_Id = i.Pathway_Group_Id
LEFT JOIN Pathway_Icons ic ON ic.Id = i.Icon_Id
WHERE g.Pathway_Id = @Pathway_Id
ORDER BY g.Order_Index, i.Parent_Id, i.Order_Index, i.Id;
