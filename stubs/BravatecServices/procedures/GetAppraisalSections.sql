-- The sections of an appraisal in their order.
SELECT AppraisalSectionId, AppraisalId, Name, Title, coalesce(Introduction, '') AS Introduction, SectionOrder
FROM Appraisal_Sections
WHERE AppraisalId = @AppraisalId
ORDER BY SectionOrder;
