-- The icons a pathway's folders and items use.
SELECT Id, Description, CDN_Address
FROM Pathway_Icons
WHERE Pathway_Id = @Pathway_Id
ORDER BY Id;
