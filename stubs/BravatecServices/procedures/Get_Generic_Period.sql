-- The periods of an organisation, of a type, holding a date.
SELECT Id, Parent_Id, Type_Id, Start_Date, End_Date
FROM Generic_Period
WHERE (@Id IS NULL OR Id = @Id)
	AND (@Parent_Id IS NULL OR Parent_Id = @Parent_Id)
	AND (@Type_Id IS NULL OR Type_Id = @Type_Id)
	AND (@Period_For_Date IS NULL OR (Start_Date <= @Period_For_Date AND End_Date > @Period_For_Date))
ORDER BY Start_Date;
