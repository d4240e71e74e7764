-- The social learning categories of an organisation (configuration table 74, key 662, made by the organisation).
SELECT DISTINCT Value AS Category
FROM Generic_Configuration
WHERE Generic_Configuration_Table_Id = 74 AND Generic_Configuration_Key_Id = 662 AND Create_Id = @MultiId
ORDER BY Value;
