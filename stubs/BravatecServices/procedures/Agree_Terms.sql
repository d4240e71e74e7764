-- Records that the user agreed to a version of the terms.
INSERT OR IGNORE INTO Terms_Agreed (TermId, MultiUserId, Agreed_Date)
SELECT Id, @MultiUserId, @Now FROM Terms WHERE Id = @TermId;
SELECT TermId, MultiUserId, Agreed_Date FROM Terms_Agreed WHERE TermId = @TermId AND MultiUserId = @MultiUserId;
