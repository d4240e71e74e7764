-- The categories a pathway sorts its items into.
SELECT Id, Description, Order_Index
FROM Pathway_Categories
WHERE Pathway_Id = @Pathway_Id
ORDER BY Order_Index, Id;
