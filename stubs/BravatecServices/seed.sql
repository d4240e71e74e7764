-- Stands in for the Bravatec server database's data, which cannot be had here: a small demo organisation.

INSERT INTO Applications (ApplicationId, Name, ApplicationKey) VALUES
	(0, 'LanlaLia', 'YOUR-APPLICATION-KEY');

INSERT INTO Multis (MultiId, CompanyName, Address1, Town, Postcode, Latitude, Longitude, BrandingId, ManagerOnlyOnlineCerts) VALUES
	(109897, 'LanlaLia Demo Ltd', '1 High Street', 'Bristol', 'BS1 4DJ', 51.4545, -2.5879, 484, 0),
	(125867, 'LanlaLia Public', NULL, NULL, NULL, NULL, NULL, 484, 0);

INSERT INTO Sites (SiteId, MultiId, Parent_SiteId, Description, Manager_MultiUserId) VALUES
	(1, 109897, NULL, 'Head Office', 200002),
	(2, 109897, 1, 'Riverside', NULL),
	(3, 109897, 1, 'Hilltop', NULL);

INSERT INTO Positions (PositionId, MultiId, Description) VALUES
	(11, 109897, 'Team Member'),
	(12, 109897, 'Site Manager'),
	(13, 109897, 'Trainer'),
	(14, 109897, 'Administrator'),
	(15, 125867, 'Guest');

INSERT INTO MultiUsers (MultiUserId, MultiId, SiteId, PositionId, Title, Firstname, Initials, Surname, Gender, DateofBirth, StaffId, Email,
		UserName, Password, ResetPassword, StartDate, Active, TCsConfirmed, Admin, CompanyAdmin, ShowReports, CreateId, CreateDate) VALUES
	(200001, 109897, 2, 11, 'Ms', 'Lucy', 'L', 'Learner', 'F', '1995-04-12T00:00:00', 'S1001', 'lucy.learner@lanlalia.example',
		'learner', 'learner1', 0, '2022-01-10T00:00:00', 1, 1, 0, 0, 0, 0, '2022-01-10T09:00:00'),
	(200002, 109897, 1, 12, 'Mr', 'Mark', 'M', 'Manager', 'M', '1980-09-30T00:00:00', 'S1002', 'mark.manager@lanlalia.example',
		'manager', 'manager1', 0, '2019-03-04T00:00:00', 1, 1, 0, 0, 1, 0, '2019-03-04T09:00:00'),
	(200003, 109897, 2, 11, 'Mr', 'Sam', 'S', 'Staff', 'M', '1998-02-01T00:00:00', 'S1003', 'sam.staff@lanlalia.example',
		'staff1', 'staff1pw', 0, '2023-06-01T00:00:00', 1, 1, 0, 0, 0, 0, '2023-06-01T09:00:00'),
	(200004, 109897, 3, 11, 'Ms', 'Sophie', 'S', 'Staff', 'F', '2000-11-20T00:00:00', 'S1004', 'sophie.staff@lanlalia.example',
		'staff2', 'staff2pw', 0, '2023-09-15T00:00:00', 1, 1, 0, 0, 0, 0, '2023-09-15T09:00:00'),
	(200005, 109897, 1, 13, 'Mr', 'Tom', 'T', 'Trainer', 'M', '1985-07-07T00:00:00', 'S1005', 'tom.trainer@lanlalia.example',
		'trainer', 'trainer1', 0, '2020-02-02T00:00:00', 1, 1, 0, 0, 0, 0, '2020-02-02T09:00:00'),
	(200006, 109897, 1, 14, 'Ms', 'Ada', 'A', 'Admin', 'F', '1978-05-05T00:00:00', 'S1006', 'ada.admin@lanlalia.example',
		'admin', 'admin1', 0, '2018-01-01T00:00:00', 1, 1, 1, 1, 1, 0, '2018-01-01T09:00:00'),
	(200007, 109897, 2, 11, 'Mr', 'Rob', 'R', 'Reset', 'M', '1990-12-12T00:00:00', 'S1007', 'rob.reset@lanlalia.example',
		'reset', 'reset1', 1, '2024-01-08T00:00:00', 1, 1, 0, 0, 0, 0, '2024-01-08T09:00:00'),
	(200100, 125867, NULL, 15, NULL, 'Public', NULL, 'Guest', NULL, NULL, NULL, NULL,
		'appv2publicfacing', '<password>', 0, '2018-01-01T00:00:00', 1, 1, 0, 0, 0, 0, '2018-01-01T09:00:00');

INSERT INTO Singles (SingleId, UserId, Title, Firstname, Surname, Email, UserName, Password, Active, CreateDate) VALUES
	(300001, 5300001, 'Mr', 'Simon', 'Single', 'simon.single@lanlalia.example', 'single', 'single1', 1, '2021-05-01T09:00:00');

-- Configuration: table 79 = applications (keys 1144/1145 = iOS/Android versions no longer allowed, "version~message~storeId"),
-- table 1 = organisation (menu tiles: value "1" shows the tile), table 43 = position.
INSERT INTO Generic_Configuration (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(0, 79, 1144, '0.9.1~This version of the app is no longer supported. Please update from the App Store.~1234567890', 'Disallowed iOS version', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(0, 79, 1145, '0.9.1~This version of the app is no longer supported. Please update from the Play Store.', 'Disallowed Android version', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 427, '1', 'Courses', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 428, '1', 'Messages', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 429, '1', 'Stats', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 215, '1', 'Events', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 431, '1', 'Bookshelf', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 432, '1', 'News', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 179, '1', 'Social Learning', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 1025, '1', 'Quiz', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 436, '1', 'Authorisations', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 437, '1', 'Certificates', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 415, '1', 'Appraisals', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 278, '1', 'Surveys', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 230, '1', 'Rotas', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 438, '1', 'User Profile', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 434, '1', 'Videos', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 445, '1', 'Career Pathway', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 1195, '1', 'Coffee Chats', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 809, '1', 'Miles', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 769, '1', 'Trainer', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(125867, 1, 427, '1', 'Courses', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(125867, 1, 429, '1', 'Stats', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(12, 43, 436, '1', 'Site managers see authorisations', '2023-01-01T00:00:00', '2023-01-01T00:00:00');

-- Table 79 key 1555: the landing page offers "Register as a new user".
INSERT INTO Generic_Bit (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value) VALUES
	(0, 79, 1555, 1);

-- Key 827: console user (object table 109) of a multi user (link table 2) or single user (link table 29).
-- Key 450: the organisation (link table 1) whose course catalogue the application (object table 79) shows.
INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Link_Description, Create_Date) VALUES
	(5200001, 109, 200001, 2, 827, 'Console user', '2022-01-10T09:00:00'),
	(5200002, 109, 200002, 2, 827, 'Console user', '2019-03-04T09:00:00'),
	(5300001, 109, 300001, 29, 827, 'Console user', '2021-05-01T09:00:00'),
	(0, 79, 109897, 1, 450, 'Find a Course catalogue', '2023-01-01T00:00:00');

INSERT INTO Features (FeatureId, FeatureName) VALUES
	(1, 'Surveys'),
	(2, 'Incidents'),
	(3, 'Authorisations'),
	(4, 'Social Learning Reviewer'),
	(5, 'Staff Appraisals'),
	(6, 'Appraisals');

INSERT INTO Feature_Access (FeatureId, MultiId, PositionId, MultiUserId) VALUES
	(1, 109897, NULL, NULL),
	(2, 109897, NULL, NULL),
	(6, 109897, NULL, NULL),
	(3, 109897, 12, NULL),
	(5, 109897, 12, NULL),
	(3, 109897, NULL, 200006),
	(4, 109897, NULL, 200006);

INSERT INTO EventTrainers (EventTrainerId, MultiId, MultiUserid, Name, Town, Mobile, eMail, Active) VALUES
	(301, 109897, 200005, 'Tom Trainer', 'Bristol', '07700 900123', 'tom.trainer@lanlalia.example', 1);

INSERT INTO ActivityCentre_Feed (User_Id, User_Type_Id, UTC_Create_Date, Path, Text, Detail, Action, Seen, Acknowledged, Area) VALUES
	(200001, 2, '2024-05-01T09:00:00', 'https://icons.example/activity/news.svg', 'New post', 'Welcome to the new learning app', NULL, 0, 0, 'News'),
	(200001, 2, '2024-05-02T10:30:00', 'https://icons.example/activity/courses.svg', 'Course assigned', 'Food Hygiene Level 2 has been assigned to you', NULL, 1, 0, 'Courses'),
	(200001, 2, '2024-05-03T14:15:00', 'https://icons.example/activity/messages.svg', 'New message', 'Your manager sent you a message', NULL, 1, 1, 'Messages'),
	(200001, 2, '2024-05-04T11:00:00', 'https://icons.example/activity/messages.svg', 'New message', 'Head Office sent a message to all staff', NULL, 0, 0, 'Messages'),
	(200002, 2, '2024-05-03T08:00:00', 'https://icons.example/activity/authorisations.svg', 'Sign-off waiting', 'Sam Staff is waiting for a sign-off', NULL, 0, 0, 'Authorisations'),
	(300001, 29, '2024-04-20T12:00:00', 'https://icons.example/activity/courses.svg', 'Course available', 'Health and Safety Essentials is available', NULL, 0, 0, 'Courses');

INSERT INTO ResourceCategories (ResourceCategoryId, Description) VALUES
	(30229, 'Industry Resources'),
	(30230, 'Thumbnails');

INSERT INTO Resources (ResourceId, MultiId, BrandingId, ResourceType, FileName, Description, ThumbnailResourceId, Active, ResourceCategoryId, DisplayOrder, Hosting_Type, CreateDate) VALUES
	(9101, 125867, 484, 'Thumbnail', 'guide-thumb.png', 'Guide thumbnail', NULL, 1, 30230, NULL, 'Azure Storage', '2023-02-01T09:00:00'),
	(9001, 125867, 484, 'PDF', 'Allergen Guide.pdf', 'Allergen Guide', 9101, 1, 30229, 1, 'Azure Storage', '2023-02-01T09:00:00'),
	(9002, 125867, 484, 'Url', 'https://www.food.gov.uk/business-guidance', 'Food Standards Guidance', NULL, 1, 30229, 2, NULL, '2023-02-01T09:00:00'),
	(9003, 125867, 484, 'PDF', 'Fire Safety Checklist.pdf', 'Fire Safety Checklist', NULL, 1, 30229, NULL, 'Azure Storage', '2023-02-01T09:00:00'),
	(9004, 125867, 484, 'PDF', 'Old Handbook.pdf', 'Old Handbook', NULL, 0, 30229, NULL, 'Azure Storage', '2020-02-01T09:00:00');

INSERT INTO Blobs (Container, File_Name, Content_Type, Content) VALUES
	('resources', '9101_guide-thumb.png', 'image/png', X'89504e470d0a1a0a0000000d4948445200000001000000010802000000907753de0000000c49444154789c6338c910030002bb0126387970950000000049454e44ae426082'),
	('resources', '9001_Allergen Guide.pdf', 'application/pdf', CAST('%PDF-1.4
1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj
2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj
3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >> endobj
4 0 obj << /Length 44 >> stream
BT /F1 12 Tf 10 50 Td (Allergen Guide) Tj ET
endstream endobj
5 0 obj << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> endobj
trailer << /Root 1 0 R >>
%%EOF
' AS BLOB)),
	('resources', '9003_Fire Safety Checklist.pdf', 'application/pdf', CAST('%PDF-1.4
1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj
2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj
3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >> endobj
4 0 obj << /Length 51 >> stream
BT /F1 12 Tf 10 50 Td (Fire Safety Checklist) Tj ET
endstream endobj
5 0 obj << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> endobj
trailer << /Root 1 0 R >>
%%EOF
' AS BLOB)),
	('news', 'kitchen.png', 'image/png', X'89504e470d0a1a0a0000000d4948445200000001000000010802000000907753de0000000c49444154789c6338c910030002bb0126387970950000000049454e44ae426082'),
	('products', 'course.png', 'image/png', X'89504e470d0a1a0a0000000d4948445200000001000000010802000000907753de0000000c49444154789c6338c910030002bb0126387970950000000049454e44ae426082');

INSERT INTO Industry_News (Id, ApplicationId, Title, Content, Tags, Image_Files, Create_Date) VALUES
	(1, 0, 'New allergen labelling rules', '<p>Food businesses must show full ingredient lists on pre-packed food.</p>', '["allergens","food safety"]', '["kitchen.png"]', '2024-04-28T08:00:00'),
	(2, 0, 'Hospitality hiring picks up', '<p>Employers report the strongest spring hiring in five years.</p>', '["jobs"]', '[]', '2024-04-30T08:00:00'),
	(3, 0, 'Fire safety week', '<p>Check your alarms and escape routes this week.</p>', '["fire safety"]', '[]', '2024-05-02T08:00:00');

INSERT INTO Mailing_Lists (Id, MultiId, Description, Auto_Subscribe) VALUES
	(1084, 1, 'App Newsletter', 1),
	(1085, 1, 'Partner Offers', 0);

INSERT INTO Products (ProductId, CustomCourseId, Title, Description, Colour, Icon_File, Image_File, HTML5Live, Active, Category) VALUES
	(3001, 0, 'Food Hygiene', 'Food Hygiene Level 2', '#2E7D32', 'course.png', 'course.png', 1, 1, 'Food Safety'),
	(3002, 0, 'Health and Safety', 'Health and Safety Essentials', '#1565C0', 'course.png', 'course.png', 1, 1, 'Compliance'),
	(3003, 0, 'Fire Safety', 'Fire Safety Awareness', '#C62828', 'course.png', 'course.png', 1, 1, 'Compliance'),
	(3004, 0, 'Allergen Awareness', 'Allergen Awareness for Food Handlers', '#6A1B9A', 'course.png', 'course.png', 1, 1, 'Food Safety'),
	(3005, 0, 'Forklift Safety', 'Forklift Truck Safety', '#EF6C00', 'course.png', 'course.png', 1, 1, 'Warehouse');

INSERT INTO ProductTiles (ProductTileId, ProductId, Image_File, Colour, Icon_File, TitleFront, TitleBack, BackDesc, InCourseLogo_File, InCourseTitle, Active, HTML5Live) VALUES
	(4001, 3001, 'course.png', '#2E7D32', 'course.png', 'Food Hygiene Level 2', 'Food Hygiene', 'Safe handling, storage and preparation of food for anyone working in a kitchen.', 'course.png', 'Food Hygiene', 1, 1),
	(4002, 3002, 'course.png', '#1565C0', 'course.png', 'Health and Safety Essentials', 'Health and Safety', 'The basics of keeping yourself and others safe at work.', 'course.png', 'Health and Safety', 1, 1),
	(4003, 3003, 'course.png', '#C62828', 'course.png', 'Fire Safety Awareness', 'Fire Safety', 'Preventing fires and what to do when the alarm sounds.', 'course.png', 'Fire Safety', 1, 1),
	(4004, 3004, 'course.png', '#6A1B9A', 'course.png', 'Allergen Awareness', 'Allergens', 'The 14 allergens and how to keep customers safe.', 'course.png', 'Allergens', 1, 1),
	(4005, 3005, 'course.png', '#EF6C00', 'course.png', 'Forklift Truck Safety', 'Forklifts', 'Operating forklift trucks safely.', 'course.png', 'Forklifts', 1, 1);

INSERT INTO Products_Used (MultiId, ProductId) VALUES
	(109897, 3001),
	(109897, 3002),
	(109897, 3003),
	(109897, 3004);

-- Terms of the demo organisation: everyone but staff2 has agreed to the current version.
INSERT INTO Terms (Id, MultiId, Value, ResourceId, Create_Date) VALUES
	(1, 109897, 'By using this app you agree to complete your assigned training honestly and to keep your sign-in details to yourself.', 0, '2022-01-01T00:00:00');

INSERT INTO Terms_Agreed (TermId, MultiUserId, Agreed_Date) VALUES
	(1, 200001, '2022-01-10T09:05:00'),
	(1, 200002, '2019-03-04T09:05:00'),
	(1, 200003, '2023-06-01T09:05:00'),
	(1, 200005, '2020-02-02T09:05:00'),
	(1, 200006, '2018-01-01T09:05:00'),
	(1, 200007, '2024-01-08T09:05:00');

-- Company news (NewsContent: the text, or for Image/Video/Audio items the stored file in container news);
-- dates are relative to the day the server starts so that the menu's last-year window shows them.
INSERT INTO News (NewsId, MultiId, NewsTitle, NewsType, NewsContent, Caption, Author, Image_Files, Active, GlobalNews, AllowComments, Priority, Live_Start_Date, Live_End_Date, CreateId, CreateDate) VALUES
	(17, 109897, 'Welcome to the new learning app', 'Text', '<p>Everything you need for your training is now in one place: courses, sign-offs and your team''s "news".</p>', 'Welcome to the new learning app', 'Mark Manager', '[]', 1, 0, 1, 1,
		strftime('%Y-%m-%dT%H:%M:%S', 'now', '-20 days'), NULL, 200002, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-20 days')),
	(18, 109897, 'Kitchen refit at Riverside', 'Image', 'kitchen.png', 'The Riverside kitchen reopens next week with new equipment.', 'Ada Admin', '[]', 1, 0, 1, NULL,
		strftime('%Y-%m-%dT%H:%M:%S', 'now', '-5 days'), NULL, 200006, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-5 days')),
	(19, 109897, 'Summer rota published', 'Text', '<p>The summer rota is now available in the app.</p>', 'The summer rota is now available', 'Mark Manager', '[]', 1, 0, 0, NULL,
		strftime('%Y-%m-%dT%H:%M:%S', 'now', '-1 days'), NULL, 200002, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-1 days')),
	(20, 109897, 'Old announcement', 'Text', '<p>Withdrawn.</p>', 'Withdrawn', 'Ada Admin', '[]', 0, 0, 0, NULL,
		strftime('%Y-%m-%dT%H:%M:%S', 'now', '-40 days'), NULL, 200006, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-40 days'));

INSERT INTO News_Read (NewsId, MultiUserId, Read_Date) VALUES
	(17, 200001, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-19 days'));

-- Surveys: a staff survey for the learner (not a pop-up one).
INSERT INTO Generic_Survey (SurveyId, MultiId, Title, Description, Display_Type, Active, LiveStartDate, LiveEndDate, CreateDate) VALUES
	(501, 109897, 'Staff Satisfaction', 'Tell us how we are doing', 0, 1, '2024-01-01T00:00:00', '2099-12-31T00:00:00', '2024-01-01T00:00:00');

INSERT INTO Generic_SurveyAssign (SurveyAssignId, SurveyId, MultiUserId, Status, Percentage_Complete, CreateDate) VALUES
	(601, 501, 200001, 'Not Started', 0, '2024-01-02T00:00:00');

-- Course results: the learner passed one course, failed one and is part way through one.
INSERT INTO Course_Results (MultiUserId, ProductId, Status, Score, Minutes_Spent, Last_Accessed) VALUES
	(200001, 3001, 'Passed', 92, 45, '2024-04-10T10:00:00'),
	(200001, 3002, 'Failed', 55, 30, '2024-04-20T10:00:00'),
	(200001, 3003, 'In Progress', NULL, 12, '2024-05-02T10:00:00'),
	(200003, 3001, 'Passed', 80, 50, '2024-03-01T10:00:00');

-- Activity feed rows of the learner that link to a task (Action is JSON {Id, Type_Id} as ActivityCenter's JSONActions; Type_Id 19 = news item)
INSERT INTO ActivityCentre_Feed (User_Id, User_Type_Id, UTC_Create_Date, Path, Text, Detail, Action, Seen, Acknowledged, Area) VALUES
	(200001, 2, '2024-05-05T08:30:00', 'https://icons.example/activity/news.svg', 'News posted', 'Summer rota published', '{"Id":19,"Type_Id":19}', 0, 0, 'News');

-- The help page's texts (table 79, for every application: Parent_Id -1): 1434 about "title|image|text", 1435 FAQ "question|answer", 1436 contact "title|text|phone|e-mail"
INSERT INTO Generic_Configuration (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(-1, 79, 1434, 'About LanlaLia|https://icons.example/help/about.png|LanlaLia brings your training, library and news together in one app.', 'Help: about', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(-1, 79, 1435, 'How do I change my password?|Open Account in the menu and choose Change password.', 'Help: FAQ', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(-1, 79, 1436, 'Support|Our team answers on weekdays, 9am to 5pm.|01632 960123|support@lanlalia.example', 'Help: contact', '2023-01-01T00:00:00', '2023-01-01T00:00:00');

-- The organisation's social-media pages (table 1 of the organisation 109897): 406 Facebook, 407 Twitter, 1432 Instagram
INSERT INTO Generic_Configuration (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(109897, 1, 406, 'https://www.facebook.com/LanlaLiaExample', 'Facebook page', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 407, 'https://twitter.com/lanlaliaexample', 'Twitter page', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 1432, 'https://www.instagram.com/lanlaliaexample', 'Instagram page', '2023-01-01T00:00:00', '2023-01-01T00:00:00');
-- Progress and records: attempts and answers behind the stats; the manager may reset failed attempts.
UPDATE MultiUsers SET ResitAdmin = 1 WHERE MultiUserId = 200002;

UPDATE Course_Results SET Attempts = 1, Pages_Complete = 20, Exam_Minutes = 10, First_Accessed = '2024-04-01T09:00:00' WHERE MultiUserId = 200001 AND ProductId = 3001;
UPDATE Course_Results SET Attempts = 2, Pages_Complete = 20, Exam_Minutes = 15, First_Accessed = '2024-04-15T09:00:00' WHERE MultiUserId = 200001 AND ProductId = 3002;
UPDATE Course_Results SET Attempts = 1, Pages_Complete = 6, First_Accessed = '2024-05-01T09:00:00' WHERE MultiUserId = 200001 AND ProductId = 3003;
UPDATE Course_Results SET Attempts = 1, Pages_Complete = 20, Exam_Minutes = 12, First_Accessed = '2024-02-20T09:00:00' WHERE MultiUserId = 200003 AND ProductId = 3001;

INSERT INTO Course_Results (MultiUserId, ProductId, Status, Score, Minutes_Spent, Last_Accessed, Attempts, Pages_Complete, Exam_Minutes, First_Accessed) VALUES
	(200004, 3002, 'Passed', 85, 35, '2024-02-11T10:00:00', 1, 20, 9, '2024-02-10T10:00:00'),
	(200004, 3003, 'Failed', 60, 20, '2024-04-22T10:00:00', 3, 20, 11, '2024-04-18T10:00:00');

INSERT INTO Course_Answers (MultiUserId, ProductId, Reference, Question, Value, IsCorrect, Action_Date) VALUES
	(200001, 3001, 'Q1', 'At what temperature should a fridge be kept?', '5°C or below', 1, '2024-04-10T09:40:00'),
	(200001, 3001, 'Q2', 'How long should you wash your hands for?', '20 seconds', 1, '2024-04-10T09:42:00'),
	(200001, 3002, 'Q1', 'Who is responsible for health and safety at work?', 'Only the manager', 0, '2024-04-20T09:30:00'),
	(200001, 3002, 'Q2', 'What must you do after an accident?', 'Record it in the accident book', 1, '2024-04-20T09:32:00'),
	(200001, 3002, 'Q3', 'When may a fire door be wedged open?', 'When it is hot', 0, '2024-04-20T09:35:00'),
	(200004, 3003, 'Q1', 'What does a red fire extinguisher hold?', 'Foam', 0, '2024-04-22T09:50:00');

-- An external training record of the learner with its evidence, and an archived one.
INSERT INTO TrainingRecords (TrainingRecordId, MultiUserId, Description, Outcome, Supplier, StartDate, EndDate, CreateDate, AmendDate, Location, Comments, Active, CreateId, AmendId) VALUES
	(9901, 200001, 'First Aid at Work', 'Passed', 'St John Ambulance', '2023-11-06T09:00:00', '2023-11-08T17:00:00', '2023-11-09T10:00:00', '2023-11-09T10:00:00', 'Bristol', 'Three-day course', 1, 200001, 200001),
	(9902, 200001, 'Barista Basics', 'Attended', 'Coffee Academy', '2022-05-10T09:00:00', '2022-05-10T16:00:00', '2022-05-11T10:00:00', '2022-05-11T10:00:00', 'Bath', NULL, 0, 200001, 200001);

INSERT INTO Documents (DocumentId, MultiUserId, ItemId, Active, UploadDate, DefaultDocument, CreateId, DocumentType, FileName) VALUES
	(8801, 200001, 9901, 1, '2023-11-09T10:05:00', 0, 200001, 'TrainingRecord', 'first-aid-certificate.pdf'),
	(8802, 200001, 0, 1, '2024-01-15T12:00:00', 0, 200001, 'Attachment', 'food-hygiene-certificate.pdf');

-- Course progress, videos and a playlist of the demo organisation.
UPDATE Course_Results SET Percentage_Complete = CASE WHEN Status = 'In Progress' THEN 40 ELSE 100 END;

INSERT INTO ResourceCategories (ResourceCategoryId, Description) VALUES
	(30231, 'Training Videos');

INSERT INTO Resources (ResourceId, MultiId, BrandingId, ResourceType, FileName, Description, ThumbnailResourceId, Active, ResourceCategoryId, DisplayOrder, Hosting_Type, CreateDate) VALUES
	(9201, 109897, NULL, 'Video', 'Knife Skills.mp4', 'Knife Skills', NULL, 1, 30231, 1, 'Azure Storage', '2024-03-01T09:00:00'),
	(9202, 109897, NULL, 'Video', 'Hand Washing.mp4', 'Hand Washing', NULL, 1, 30231, 2, 'Azure Storage', '2024-03-02T09:00:00');

INSERT INTO Blobs (Container, File_Name, Content_Type, Content) VALUES
	('resources', '9201_Knife Skills.mp4', 'video/mp4', X'000000186674797069736f6d0000020069736f6d69736f32000000086d646174'),
	('resources', '9202_Hand Washing.mp4', 'video/mp4', X'000000186674797069736f6d0000020069736f6d69736f32000000086d646174');

INSERT INTO Playlists (Id, MultiId, Title, Parent_Id, DisplayOrder, ThumbnailResourceId) VALUES
	(701, 109897, 'Kitchen Basics', NULL, 1, NULL);

INSERT INTO Playlist_Items (PlaylistId, ResourceId, DisplayOrder) VALUES
	(701, 9202, 1),
	(701, 9201, 2);

-- The manager opened the allergen guide twice and the learner once: it trends for the organisation.
INSERT INTO Resource_Views (MultiUserId, ResourceId, Viewed_Date) VALUES
	(200002, 9001, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-2 days')),
	(200002, 9001, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-40 days')),
	(200001, 9003, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-3 days'));

-- A grouped course: the custom course "Kitchen Induction" (802) holds the custom course "House Rules" (801)
-- (key 1488 links a parent course to a child course; table 68 = custom courses).
INSERT INTO Products (ProductId, CustomCourseId, Title, Description, Colour, Icon_File, Image_File, HTML5Live, Active, Category) VALUES
	(3006, 802, 'Kitchen Induction', 'Your first week in our kitchens', '#00838F', 'course.png', 'course.png', 1, 1, 'Food Safety'),
	(3007, 801, 'House Rules', 'How we work at LanlaLia Demo', '#00838F', 'course.png', 'course.png', 1, 1, 'Food Safety');

INSERT INTO Products_Used (MultiId, ProductId) VALUES
	(109897, 3006),
	(109897, 3007);

INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Link_Description, Create_Date) VALUES
	(802, 68, 801, 68, 1488, 'Kitchen Induction holds House Rules', '2024-01-01T00:00:00');

-- The career pathways of the demo organisation.
INSERT INTO Pathways (Id, MultiId, Description, Active) VALUES
	(41, 109897, 'Kitchen Team Pathway', 1),
	(42, 109897, 'Front of House Pathway', 1);

-- Sign-offs. Kitchen Induction holds three checks and a nested group; reading the allergen guide needs the guide
-- viewed first (configuration table 45 = checklist items, key 455: a resource linked to an authorisation), the hand washing check needs an
-- evidence photo (key 456). The learner and both staff have the checklists.
INSERT INTO Authorisation_Groups (AuthorisationGroupId, MultiId, ParentGroupId, Description, DisplayOrder, Expired) VALUES
	(701, 109897, 0, 'Kitchen Induction', 1, 0),
	(702, 109897, 701, 'Opening Checks', 1, 0),
	(703, 109897, 0, 'Front of House', 2, 0);

INSERT INTO Authorisation_Items (AuthorisationId, AuthorisationGroupId, Description, DisplayOrder, AllowComments, ShowNAOption) VALUES
	(7001, 701, 'Fire exits shown', 1, 2, 1),
	(7002, 701, 'Hand washing demonstrated', 2, NULL, NULL),
	(7003, 701, 'Allergen guide read', 3, NULL, NULL),
	(7004, 702, 'Fridge temperatures logged', 1, 1, NULL),
	(7005, 703, 'Greeting customers', 1, 3, NULL);

INSERT INTO Authorisation_Assigns (AuthorisationAssignId, AuthorisationId, MultiUserId, SelfAuthDate, AuthorisedById, AuthorisedDate) VALUES
	(8001, 7001, 200001, NULL, NULL, NULL),
	(8002, 7002, 200001, NULL, NULL, NULL),
	(8003, 7003, 200001, NULL, NULL, NULL),
	(8004, 7004, 200001, NULL, NULL, NULL),
	(8005, 7005, 200001, '2024-04-01T10:00:00', 200002, '2024-04-02T10:00:00'),
	(8011, 7001, 200003, '2024-05-01T10:00:00', NULL, NULL),
	(8012, 7002, 200003, '2024-05-01T10:05:00', NULL, NULL),
	(8013, 7003, 200003, NULL, NULL, NULL),
	(8014, 7004, 200003, NULL, NULL, NULL),
	(8021, 7005, 200004, '2024-05-02T09:00:00', NULL, NULL);

INSERT INTO Generic_Configuration (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(7003, 45, 455, '9001', 'Resource to view before sign-off', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(7002, 45, 456, '1', 'Evidence photo required', '2024-01-01T00:00:00', '2024-01-01T00:00:00');

-- Key 143: managers may sign off a whole group of a staff member's checklist at once.
INSERT INTO Generic_Configuration (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(109897, 1, 143, '1', 'Authorise whole groups', '2024-01-01T00:00:00', '2024-01-01T00:00:00');

-- The learner's Staff Satisfaction survey has two sections; a Kitchen Feedback survey the learner has submitted.
INSERT INTO Generic_Survey (SurveyId, MultiId, Title, Description, Display_Type, Active, LiveStartDate, LiveEndDate, CreateDate) VALUES
	(502, 109897, 'Kitchen Feedback', 'How was the kitchen refit?', 0, 1, '2024-01-01T00:00:00', '2099-12-31T00:00:00', '2024-03-01T00:00:00');

INSERT INTO Generic_SurveyAssign (SurveyAssignId, SurveyId, MultiUserId, Status, Percentage_Complete, CreateDate, Submit_Id, Submit_Date) VALUES
	(602, 502, 200001, 'Submitted', 100, '2024-03-02T00:00:00', 200001, '2024-03-03T10:00:00');

INSERT INTO Generic_SurveySection (Id, SurveyId, Title, Description, "Order", Active) VALUES
	(511, 501, 'About you', 'A few questions about your role.', 1, 1),
	(512, 501, 'Your team', 'How your team works together.', 2, 1),
	(521, 502, 'The new kitchen', 'Your view of the refit.', 1, 1);

INSERT INTO Generic_SurveyQuestion (Id, SectionId, QuestionTypeId, QuestionOrder, QuestionDescription, Information, QuestionParameters, Mandatory, Active) VALUES
	(5111, 511, 1, 1, 'What do you enjoy most about your job?', NULL, '', '1', 1),
	(5121, 512, 2, 1, 'How well does your team work together?', NULL, 'Very well;Well;Not well', '0', 1),
	(5211, 521, 1, 1, 'What do you think of the new kitchen?', NULL, '', '1', 1);

INSERT INTO Generic_SurveyAnswer (Id, SurveyAssignId, SurveyQuestionId, Answer, Active, CreateId, AmendId, CreateDate, AmendDate) VALUES
	(1, 602, 5211, 'Much more space to work in', 1, 200001, 200001, '2024-03-03T10:00:00', '2024-03-03T10:00:00');

-- Incidents. Key 435: the Stats page shows the Incidents button. Each site has its own account for site incidents.
INSERT INTO Generic_Configuration (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(109897, 1, 435, '1', 'Incidents', '2024-01-01T00:00:00', '2024-01-01T00:00:00');

UPDATE Sites SET Site_MultiUserId = 900000 + SiteId WHERE MultiId = 109897;

INSERT INTO Incidents (IncidentId, MultiUserId, IncidentDate, IncidentTime, IncidentLocation, TypeOfIncident, IncidentType, IncidentDescription, ReportedBy, Submitted, CreateId, CreateDate) VALUES
	(4001, 900002, '2024-04-20T00:00:00', '14:30', 'Kitchen', 'Property Damage', 'Burst/Overflow', 'Dishwasher overflowed onto the kitchen floor', 'Sam Staff', 1, 200003, '2024-04-20T15:00:00'),
	(4002, 900003, '2024-05-01T00:00:00', '19:10', 'Bar Area', 'Crime/Violence', 'Vandalism', 'Broken glass left on the bar', 'Sophie Staff', 1, 200004, '2024-05-01T19:30:00');

-- Events. Table 1 key 10: bookings need the user's confirmation; key 198: booked users may cancel their attendance.
INSERT INTO Generic_Configuration (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(109897, 1, 10, '1', 'Event bookings need confirming', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(109897, 1, 198, '1', 'Booked users may cancel', '2023-01-01T00:00:00', '2023-01-01T00:00:00');

INSERT INTO EventCourseNames (EventCourseNamesId, MultiId, Description, DisplayOrder, CourseType, What_To_Expect, RegisterInterest) VALUES
	(11, 109897, 'Food Safety Workshop', 1, 'Classroom', 'A hands-on morning on safe food handling.', 0),
	(12, 109897, 'First Aid Refresher', 2, 'Classroom', 'Practise CPR and the recovery position.', 0),
	(13, 109897, 'Fire Marshal Training', 3, 'Classroom', 'What a fire marshal does before, during and after an alarm.', 0),
	(14, 109897, 'Customer Service Masterclass', 4, 'Workshop', 'Handling complaints with confidence.', 1);

INSERT INTO EventVenues (EventVenueId, MultiId, VenueName, Address1, Town, County, Postcode, Latitude, Longitude) VALUES
	(21, 109897, 'Riverside Training Room', '12 Quay Street', 'Bristol', 'Avon', 'BS1 4DJ', 51.4536, -2.5952),
	(22, 109897, 'Hilltop Hall', '3 Park Row', 'Bristol', 'Avon', 'BS8 1TH', 51.4584, -2.6030);

-- Dates are relative to the day the server starts: three coming events, one past, one not dated yet.
INSERT INTO EventCourses (EventCourseId, EventDate, EventEndDate, EventTrainerId, EventVenueId, EventCourseNamesId, MultiId, EventOrganiser, Active, InviteOnly, MinAttendees, MaxAttendees, Agenda) VALUES
	(401, date('now', '+3 days') || 'T10:00:00', date('now', '+3 days') || 'T12:00:00', 301, 21, 11, 109897, 200006, 1, 0, 2, 10, 'Hand washing, storage, cross-contamination.'),
	(402, date('now', '+5 days') || 'T09:30:00', date('now', '+5 days') || 'T16:00:00', 301, 22, 12, 109897, 200006, 1, 0, 2, 8, 'CPR, bleeding, burns.'),
	(403, date('now', '+4 days') || 'T14:00:00', date('now', '+4 days') || 'T15:00:00', 301, 21, 13, 109897, 200006, 1, 0, 1, 6, 'Alarms, evacuation, roll call.'),
	(404, NULL, NULL, NULL, 22, 14, 109897, 200006, 1, 0, NULL, 12, NULL),
	(405, date('now', '-10 days') || 'T10:00:00', date('now', '-10 days') || 'T12:00:00', 301, 21, 11, 109897, 200006, 1, 0, 2, 10, NULL);

INSERT INTO EventBookings (EventBookingId, EventCourseId, MultiUserId, Attended, BookingDate, CreateId, CreateDate, AttendanceConfirmed) VALUES
	(501, 402, 200001, NULL, date('now', '-2 days') || 'T09:00:00', 200006, date('now', '-2 days') || 'T09:00:00', NULL),
	(502, 403, 200001, NULL, date('now', '-3 days') || 'T09:00:00', 200006, date('now', '-3 days') || 'T09:00:00', 1),
	(503, 403, 200004, NULL, date('now', '-3 days') || 'T09:00:00', 200006, date('now', '-3 days') || 'T09:00:00', 1),
	(504, 405, 200001, 1, date('now', '-20 days') || 'T09:00:00', 200006, date('now', '-20 days') || 'T09:00:00', 1);

-- Sam Staff asked his manager for a place on the Food Safety Workshop.
INSERT INTO EventBookingPending (Id, EventCourseId, MultiUserId, ManagerMultiUserId, CreateDate) VALUES
	(601, 401, 200003, 200002, date('now', '-1 days') || 'T08:00:00');

INSERT INTO Meetings (Id, Title, Start_Date, End_Date, Created_By_Id, Cancelled, External_Id, External_Url) VALUES
	(701, 'Team catch-up', date('now', '+2 days') || 'T11:00:00', date('now', '+2 days') || 'T11:30:00', 200006, 0, 9701, 'https://whereby.example/team-catch-up');

INSERT INTO Meeting_Users (Meeting_Id, Object_Id, Type_Id) VALUES
	(701, 200006, 2),
	(701, 200001, 2),
	(701, 200002, 2);

-- Video meetings: the organisation holds a video call provider (table 72), so its admins may set up meetings.
INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Link_Description, Create_Date) VALUES
	(109897, 1, 1, 72, 582, 'Whereby', '2023-01-01T00:00:00');
-- The invitees of the team catch-up as the app reads them: links of the meeting (table 17, key 1475) to users (table 2).
INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Create_Id, Create_Date) VALUES
	(701, 17, 200001, 2, 1475, 200006, '2023-01-01T00:00:00'),
	(701, 17, 200002, 2, 1475, 200006, '2023-01-01T00:00:00');

-- Messages. The manager wrote to the learner and the staff; head office wrote to the learner (unread).
INSERT INTO Messages (MessageId, MultiId, MessageTitle, HtmlContent, MessageLink, Parent_Id, Active, CreateId, CreateDate) VALUES
	(701, 109897, 'Team meeting on Friday', '<p>Please come to the team meeting on Friday at 9am in the Riverside kitchen.</p>', '', NULL, 1, 200002, '2024-05-03T14:15:00'),
	(702, 109897, 'New allergen training', '<p>Everyone must complete the allergen course by the end of the month.</p>', '', NULL, 1, 200006, '2024-05-04T11:00:00');

INSERT INTO Message_Assign (MessageId, MultiUserId, HasRead, Read_Date, Archived) VALUES
	(701, 200001, 1, '2024-05-03T15:00:00', 0),
	(701, 200003, 0, NULL, 0),
	(702, 200001, 0, NULL, 0);

INSERT INTO Divisions (DivisionId, MultiId, Description) VALUES
	(21, 109897, 'Kitchens');

UPDATE MultiUsers SET DivisionId = 21 WHERE MultiUserId IN (200001, 200003, 200004);

INSERT INTO Roles (RoleId, MultiId, Description, Colour) VALUES
	(31, 109897, 'First Aider', '#C62828');

INSERT INTO MultiUser_Roles (RoleId, MultiUserId) VALUES
	(31, 200003);

-- The manager liked and commented on the kitchen news.
INSERT INTO News_Likes (NewsId, MultiUserId, LikeDate) VALUES
	(18, 200002, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-4 days'));

INSERT INTO News_Comments (NewsId, MultiUserId, Comments, CommentDate, Active) VALUES
	(18, 200002, 'Looking forward to cooking in it!', strftime('%Y-%m-%dT%H:%M:%S', 'now', '-4 days'), 1);

-- Rota shifts around the day the server starts (Riverside: the learner and Sam; Head Office: the manager).
INSERT INTO Rota_Shifts (MultiUserId, SiteId, Start, End) VALUES
	(200001, 2, strftime('%Y-%m-%dT09:00:00', 'now'), strftime('%Y-%m-%dT13:00:00', 'now')),
	(200001, 2, strftime('%Y-%m-%dT14:00:00', 'now', '+1 days'), strftime('%Y-%m-%dT20:00:00', 'now', '+1 days')),
	(200003, 2, strftime('%Y-%m-%dT08:00:00', 'now'), strftime('%Y-%m-%dT16:00:00', 'now')),
	(200002, 1, strftime('%Y-%m-%dT09:00:00', 'now', '+2 days'), strftime('%Y-%m-%dT17:00:00', 'now', '+2 days'));

-- Two campus badges of the demo organisation; the learner earned the first. The learner moved site once.
INSERT INTO Generic_Configuration (Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(90001, 109897, 1, 1420, 'Food Safety Star', 'Passed every food safety course', '2023-01-01T00:00:00', '2023-01-01T00:00:00'),
	(90002, 109897, 1, 1420, 'Fire Marshal', 'Passed fire safety', '2023-01-01T00:00:00', '2023-01-01T00:00:00');

INSERT INTO Campus_Badges_Earned (MultiUserId, BadgeId, Earned_Date) VALUES
	(200001, 90001, '2024-04-10T10:00:00');

INSERT INTO Profile_Audit_Trail (MultiUserId, ColumnName, OldValue, NewValue, OldDescription, NewDescription, ChangeDate) VALUES
	(200001, 'SiteId', '3', '2', 'Hilltop', 'Riverside', '2023-03-01T09:00:00');

-- Miles. Organisation config (table 1): key 879 = Miles a manager may give a month, key 250 = reward types;
-- under each reward (table 17): key 251 = its description, key 252 = its Miles ("3x10": 10 Miles, at most 3 a week).
-- Positions linked to rewards (table 43, key 1096) give only those, from their own Miles; other positions give any
-- other reward from their monthly allowance.
INSERT INTO Generic_Configuration (Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(13001, 109897, 1, 879, '200', 'Miles a month', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(13002, 109897, 1, 250, 'User to User Gift', 'Reward', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(13003, 109897, 1, 250, 'Great Service', 'Reward', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(13004, 13002, 17, 251, 'A gift from a colleague', 'Description', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(13005, 13002, 17, 252, '5', 'Miles', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(13006, 13003, 17, 251, 'Great customer service', 'Description', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(13007, 13003, 17, 252, '3x20', 'Miles', '2024-01-01T00:00:00', '2024-01-01T00:00:00');

INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Link_Description, Create_Date) VALUES
	(11, 43, 13002, 17, 1096, 'Team members give user to user gifts', '2024-01-01T00:00:00');

-- The current month is a gifting period (made relative to the day the server starts).
INSERT INTO Generic_Period (Id, Parent_Id, Type_Id, Start_Date, End_Date) VALUES
	(13101, 109897, 3, strftime('%Y-%m-01T00:00:00', 'now'), strftime('%Y-%m-01T00:00:00', 'now', 'start of month', '+1 month'));

-- Miles already given: the manager gave the learner 100 and Sam 60 for great service; Sam gave the learner 5.
INSERT INTO Generic_League_Point (Id, MultiId, Parent_Id, Generic_Configuration_Table_Id, Value, Notes, Create_Id, Create_Date) VALUES
	(13201, 109897, 13101, 47, 100, 'Great customer service', 200002, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-3 days')),
	(13202, 109897, 13101, 47, 60, 'Great customer service', 200002, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-2 days')),
	(13203, 109897, 13101, 47, 5, 'Thanks for the cover', 200003, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-1 days'));

INSERT INTO Generic_League_Point_Earner (Point_Id, Parent_Id, Generic_Configuration_Table_Id, Create_Id, Create_Date) VALUES
	(13201, 200001, 2, 200002, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-3 days')),
	(13201, 2, 50, 200002, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-3 days')),
	(13202, 200003, 2, 200002, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-2 days')),
	(13202, 2, 50, 200002, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-2 days')),
	(13203, 200001, 2, 200003, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-1 days')),
	(13203, 2, 50, 200003, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-1 days'));

-- Prizes (organisation config key 858, "Miles;prize") with their pictures, and the PIN managers enter to hand one over (key 874).
INSERT INTO Generic_Configuration (Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(13011, 109897, 1, 858, '50;Free coffee', 'Prize', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(13012, 109897, 1, 858, '500;Extra day off', 'Prize', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(13013, 109897, 1, 874, '4321', 'Prize PIN', '2024-01-01T00:00:00', '2024-01-01T00:00:00');

INSERT INTO Documents (DocumentId, MultiUserId, ItemId, Active, UploadDate, DocumentType, FileName) VALUES
	(13301, -1, 13011, 1, '2024-01-01T00:00:00', 'Prizes', 'coffee.png'),
	(13302, -1, 13012, 1, '2024-01-01T00:00:00', 'Prizes', 'dayoff.png');

-- A team member with a live, unsubmitted pop-up survey (Display_Type 27, the home screen's splash survey) of one single-choice question.
-- She works at a site of her own outside the manager's sites, so she is nobody's staff.
INSERT INTO Sites (SiteId, MultiId, Parent_SiteId, Description, Manager_MultiUserId) VALUES
	(70, 109897, NULL, 'Harbourside', NULL);

INSERT INTO MultiUsers (MultiUserId, MultiId, SiteId, PositionId, Title, Firstname, Initials, Surname, Gender, DateofBirth, StaffId, Email,
		UserName, Password, ResetPassword, StartDate, Active, TCsConfirmed, Admin, CompanyAdmin, ShowReports, CreateId, CreateDate) VALUES
	(200070, 109897, 70, 11, 'Ms', 'Paula', 'P', 'Popup', 'F', '1996-03-03T00:00:00', 'S1070', 'paula.popup@lanlalia.example',
		'popup', 'popup1', 0, '2024-02-01T00:00:00', 1, 1, 0, 0, 0, 0, '2024-02-01T09:00:00');

INSERT INTO Terms_Agreed (TermId, MultiUserId, Agreed_Date) VALUES
	(1, 200070, '2024-02-01T09:05:00');

INSERT INTO Generic_Survey (SurveyId, MultiId, Title, Description, Display_Type, Active, LiveStartDate, LiveEndDate, CreateDate) VALUES
	(570, 109897, 'Pulse Check', 'How are you feeling this week?', 27, 1, '2024-01-01T00:00:00', '2099-12-31T00:00:00', '2024-02-01T00:00:00');

INSERT INTO Generic_SurveyAssign (SurveyAssignId, SurveyId, MultiUserId, Status, Percentage_Complete, CreateDate) VALUES
	(670, 570, 200070, 'Not Started', 0, '2024-02-02T00:00:00');

INSERT INTO Generic_SurveySection (Id, SurveyId, Title, Description, "Order", Active) VALUES
	(571, 570, 'This week', 'Your week at work.', 1, 1);

INSERT INTO Generic_SurveyQuestion (Id, SectionId, QuestionTypeId, QuestionOrder, QuestionDescription, Information, QuestionParameters, Mandatory, Active) VALUES
	(5701, 571, 2, 1, 'How do you feel about work this week?', NULL, 'Great;Fine;Not good', '1', 1);

-- A video meeting under way since a few minutes ago (times relative to the server's start), set up by the admin with the trainer invited.
INSERT INTO Meetings (Id, Title, Start_Date, End_Date, Created_By_Id, Cancelled, External_Id, External_Url) VALUES
	(7070, 'Daily huddle', strftime('%Y-%m-%dT%H:%M:00', 'now', 'localtime', '-5 minutes'), strftime('%Y-%m-%dT%H:%M:00', 'now', 'localtime', '+2 hours'),
		200006, 0, 7070, 'https://whereby.example/daily-huddle');

INSERT INTO Meeting_Users (Meeting_Id, Object_Id, Type_Id) VALUES
	(7070, 200006, 2),
	(7070, 200005, 2);

INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Create_Id, Create_Date) VALUES
	(7070, 17, 200005, 2, 1475, 200006, '2024-01-01T00:00:00');

-- Health and Safety gives no online certificate.
UPDATE Products SET Online_Certificate = 0 WHERE ProductId = 3002;
-- The learner and the manager may keep training records (StatsTimeline's "Add Training Record").
UPDATE MultiUsers SET TrainingRecordAdmin = 1 WHERE UserName IN ('learner', 'manager');

-- Social learning. Categories of the demo organisation (no icon documents); two live posts
-- (a photo by Sam, a text post by the manager) and one pending post by Sophie. Ada the admin reviews posts (feature 4 above).
INSERT INTO Generic_Configuration (Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Id, Create_Date, Amend_Date) VALUES
	(11601, 0, 74, 662, 'Food Safety', 'Social learning category', 109897, '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(11602, 0, 74, 662, 'Customer Service', 'Social learning category', 109897, '2024-01-01T00:00:00', '2024-01-01T00:00:00');

INSERT INTO User_Uploads (Id, MultiUserId, Title, Description, Category, Tags, FileType, UploadStartDate, UploadEndDate, Approved, Rejected, CheckedById, CheckedDate) VALUES
	(11701, 200003, 'Labelling the fridge', 'Every tub gets a date label', 'Food Safety', 'fridge,labels', 'png',
		strftime('%Y-%m-%dT10:00:00', 'now', '-3 days'), strftime('%Y-%m-%dT10:01:00', 'now', '-3 days'), 1, 0, 200006, strftime('%Y-%m-%dT12:00:00', 'now', '-3 days')),
	(11702, 200002, 'Greeting guests', 'Smile and greet within ten seconds', 'Customer Service', 'welcome', 'text',
		strftime('%Y-%m-%dT09:00:00', 'now', '-2 days'), strftime('%Y-%m-%dT09:00:00', 'now', '-2 days'), 1, 0, 200006, strftime('%Y-%m-%dT11:00:00', 'now', '-2 days')),
	(11703, 200004, 'Closing checklist', 'What I check before locking up', 'Food Safety', 'closing', 'text',
		strftime('%Y-%m-%dT18:00:00', 'now', '-1 days'), strftime('%Y-%m-%dT18:00:00', 'now', '-1 days'), 0, 0, NULL, NULL);

-- The photo of the first post (a 1x1 PNG).
INSERT INTO Blobs (Container, File_Name, Content_Type, Content) VALUES
	('social', '11701.png', 'image/png', unhex('89504E470D0A1A0A0000000D49484452000000010000000108060000001F15C4890000000D4944415478DA63F8CFC0F01F0005000201A1C2A3F00000000049454E44AE426082'));

-- Sam likes the manager's post, the manager comments on Sam's.
INSERT INTO User_Upload_Likes (UserUploadId, MultiUserId, "Like", Dislike, Guid) VALUES
	(11702, 200003, 1, 0, 'a1b2c3d4-0000-4000-8000-000000011702');
INSERT INTO User_Upload_Comments (UserUploadId, Comment, Active, Create_Id, Create_Date, Amend_Id, Amend_Date) VALUES
	(11701, 'Great tip, thanks Sam', 1, 200002, strftime('%Y-%m-%dT13:00:00', 'now', '-3 days'), 200002, strftime('%Y-%m-%dT13:00:00', 'now', '-3 days'));

-- The career pathways' groups, folders, items and messages.
-- Kitchen Team Pathway (41): two groups, the learner belongs to Kitchen Team; its folder Kitchen Team holds Food Safety
-- and Knife Skills, which opens once Food Safety is done. Front of House Pathway (42): one group whose one folder
-- (the group's own) sorts its items into categories.
INSERT INTO Pathway_Groups (Pathway_Group_Id, Pathway_Id, Description, Order_Index) VALUES
	(411, 41, 'Kitchen Team', 1),
	(412, 41, 'Head Chef', 2),
	(420, 42, 'Front of House', 1);

INSERT INTO Pathway_Group_Members (Pathway_Group_Id, MultiUserId) VALUES
	(411, 200001),
	(420, 200001);

INSERT INTO Pathway_Icons (Id, Pathway_Id, Description, CDN_Address) VALUES
	(4101, 41, 'Folder', 'https://icons.example/pathway/folder.png'),
	(4102, 41, 'Document', 'https://icons.example/pathway/document.png'),
	(4103, 41, 'Star', 'https://icons.example/pathway/star.png');

INSERT INTO Pathway_Folders (Id, Pathway_Group_Id, Parent_Id, Icon_Id, Description, Order_Index) VALUES
	(501, 411, NULL, 4101, 'Kitchen Team', 1),
	(502, 412, NULL, 4101, 'Head Chef', 2),
	(511, 411, 501, 4101, 'Food Safety', 1),
	(512, 411, 501, 4101, 'Knife Skills', 2),
	(521, 412, 502, 4101, 'Menu Planning', 1),
	(420, 420, NULL, 4101, 'Front of House', 1);

INSERT INTO Pathway_Categories (Id, Pathway_Id, Description, Order_Index) VALUES
	(431, 42, 'Health and Safety', 1),
	(432, 42, 'Service', 2);

INSERT INTO Pathway_Items (Id, Pathway_Group_Id, Parent_Id, Category_Id, Order_Index, GroupOrder, Icon_Id, Description, Action, Action_Data, Action_Data_2) VALUES
	(601, 411, 511, NULL, 1, 1, 4102, 'Read the Allergen Guide', 'Resource', '9001', NULL),
	(602, 411, 512, NULL, 1, 1, 4102, 'Watch Knife Skills', 'Resource', '9201', NULL),
	(603, 412, 521, NULL, 1, 1, 4102, 'Watch Hand Washing', 'Resource', '9202', NULL),
	(621, 420, 420, 431, 1, 1, 4102, 'Fire Safety Checklist', 'Resource', '9003', NULL),
	(622, 420, 420, 432, 2, 1, 4102, 'Food Standards Guidance', 'Resource', '9002', NULL);

-- Knife Skills (folder, table 87) depends on the folder Food Safety.
INSERT INTO Generic_Dependency (Id, Object_Id, Object_Generic_Configuration_Table_Id, Dependency_Generic_Configuration_Table_Id, Dependency_Value) VALUES
	(1, 512, 87, 87, 511);

INSERT INTO Pathway_Progression (Id, Object_Id, Generic_Configuration_Table_Id, Percentage, Title, Information, Icon_Id, Active) VALUES
	(1, 41, 108, 0, 'Welcome to the Kitchen Team Pathway', 'Work through each area in turn: Knife Skills opens once Food Safety is done.', 4103, 1),
	(2, 41, 108, 50, 'Halfway there', 'You have finished half of the Kitchen Team areas. Keep going!', 4103, 1),
	(3, 41, 108, 25, 'Old notice', 'No longer shown.', NULL, 0);

-- Coffee-chat topics of the demo organisation (Id 13764 "Other", the app's own id for it, lets the user name one), and a chat
-- the manager asked the learner for (waiting for the learner to accept).
INSERT INTO Coffee_Chat_Topics (Id, MultiId, Label, Colour) VALUES
	(1, 109897, 'Career development', '#2E86C1'),
	(2, 109897, 'Training', '#28B463'),
	(13764, 109897, 'Other', '#AAAAAA');
INSERT INTO Coffee_Chats (Id, MultiId, RequesterId, TopicId, Location, StartTime, EndTime, Note, CreateDate) VALUES
	(501, 109897, 200002, 1, 'Riverside café', strftime('%Y-%m-%dT10:00:00', 'now', '+3 days'), strftime('%Y-%m-%dT10:30:00', 'now', '+3 days'),
		'Your next steps', strftime('%Y-%m-%dT%H:%M:%S', 'now', '-1 days'));
INSERT INTO Coffee_Chat_Recipients (CoffeeChatId, MultiUserId, Accepted) VALUES (501, 200001, 0);

-- The annual review (two sections: questions for employee and manager, objectives), assigned to
-- the learner and to staff1 and staff2 with their manager; staff1 has answered and submitted to the manager.
INSERT INTO Appraisals (AppraisalId, MultiId, Title, Introduction, AppraisalTerm, EndDate) VALUES
	(501, 109897, 'Annual Review 2024', '<p>Look back on your year and agree your objectives with your manager.</p>', 'Annual', '2099-12-31T00:00:00');

INSERT INTO Appraisal_Sections (AppraisalSectionId, AppraisalId, Name, Title, Introduction, SectionOrder) VALUES
	(601, 501, 'Review', 'Your Year', '', 1),
	(602, 501, 'Objectives', 'Objectives', '', 2);

INSERT INTO Appraisal_Questions (AppraisalQuestionId, AppraisalSectionId, Name, Title, Description, QuestionType, QuestionParameters, Target, Mandatory, QuestionOrder) VALUES
	(701, 601, 'WentWell', 'What went well this year?', 'Think of your main achievements.', 'TextNoComments', '', 'EmployeeAndManager', 'Employee', 1),
	(702, 601, 'Improve', 'What would you like to improve?', NULL, 'TextNoComments', '', 'Employee', NULL, 2),
	(703, 602, 'Objectives', 'Objectives for next year', NULL, 'Objectives', 'Annual Objective', 'EmployeeAndManager', NULL, 1);

INSERT INTO Appraisal_Assigns (AppraisalAssignId, AppraisalId, EmployeeMultiUserId, ManagerMultiUserId, AppraisalStatus, AssignDate) VALUES
	(801, 501, 200001, 200002, 'Awaiting Employee', '2024-04-01T09:00:00'),
	(802, 501, 200003, 200002, 'Awaiting Manager', '2024-04-01T09:00:00'),
	(803, 501, 200004, 200002, 'Awaiting Employee', '2024-04-01T09:00:00');

INSERT INTO Appraisal_Answers (AppraisalAssignId, AppraisalQuestionId, MultiUserId, AnswerValue, Comments, AnswerOveridden, AmendId, AmendDate) VALUES
	(802, 701, 200003, 'Opened the new Riverside bar', '', 0, 200003, '2024-04-10T09:00:00'),
	(802, 702, 200003, 'Stock control', '', 0, 200003, '2024-04-10T09:00:00');

INSERT INTO Appraisal_Objectives (MultiUserId, CreatedOnAppraisalAssignId, ObjectiveTitle, ObjectiveDescription, ObjectiveType, Active) VALUES
	(200003, 802, 'Train two new starters', '', 'Annual Objective', 1);

-- The quiz. An individual quiz (Display_Type 22) and a team quiz (21), each with a round open
-- this week; a question's choices are ';' apart, the right one starts with '*'. Teams are organisation config rows
-- (table 1, key 1026, Parent_Id the organisation) under the quiz's team group (Parent_Id -1); members are linked to a
-- team (table 17) as users (table 2). The quiz intro video is config key 1132.
INSERT INTO Generic_Survey (SurveyId, MultiId, Title, Description, Display_Type, Active, LiveStartDate, LiveEndDate, CreateDate) VALUES
	(13401, 109897, 'Food Safety Quiz', 'How well do you know food safety?', 22, 1,
		strftime('%Y-%m-%dT%H:%M:%S', 'now', '-7 days'), strftime('%Y-%m-%dT%H:%M:%S', 'now', '+30 days'), '2024-01-01T00:00:00'),
	(13402, 109897, 'Team Cup', 'Play for your team', 21, 1,
		strftime('%Y-%m-%dT%H:%M:%S', 'now', '-7 days'), strftime('%Y-%m-%dT%H:%M:%S', 'now', '+30 days'), '2024-01-01T00:00:00');

INSERT INTO Generic_SurveySection (Id, SurveyId, Title, Description, "Order", Active, LiveStartDate, LiveEndDate) VALUES
	(13411, 13401, 'Round 1: Kitchen basics', 'Questions on the kitchen basics', 1, 1,
		strftime('%Y-%m-%dT%H:%M:%S', 'now', '-1 days'), strftime('%Y-%m-%dT%H:%M:%S', 'now', '+6 days')),
	(13421, 13402, 'Team round 1', 'The first team round', 1, 1,
		strftime('%Y-%m-%dT%H:%M:%S', 'now', '-1 days'), strftime('%Y-%m-%dT%H:%M:%S', 'now', '+6 days'));

INSERT INTO Generic_SurveyQuestion (Id, SectionId, QuestionTypeId, QuestionOrder, QuestionDescription, Information, QuestionParameters, Mandatory, Active) VALUES
	(13412, 13411, 2, 1, 'At what temperature should a fridge be kept?', NULL, 'Below 20C;*Below 5C;Below 10C', '1', 1),
	(13413, 13411, 2, 2, 'How long should you wash your hands for?', NULL, '*20 seconds;5 seconds', '1', 1),
	(13414, 13411, 2, 3, 'Which board is for raw meat?', NULL, 'Green;*Red;Blue', '1', 1),
	(13422, 13421, 2, 1, 'What colour is a food safety sign?', NULL, '*Green;Purple', '1', 1);

INSERT INTO Generic_Configuration (Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(13431, -1, 1, 1026, 'Quiz teams', 'Group Type', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(13432, 109897, 1, 1132, '91899', 'Quiz intro video', '2024-01-01T00:00:00', '2024-01-01T00:00:00');

-- Achievements of the demo organisation.
INSERT INTO Generic_Achievement (Id, MultiId, Name, Description, Value, CDN_Icon_Address, Measure, Target) VALUES
	(13501, 109897, 'First Gift', 'Give a colleague your first gift', 10, 'first-gift.png', 'gifts_given', 1),
	(13502, 109897, 'Quiz Rookie', 'Play your first quiz round', 10, 'quiz-rookie.png', 'quiz_rounds', 1),
	(13503, 109897, 'Century', 'Earn 100 Miles', 20, 'century.png', 'miles_earned', 100);

-- The manager leads a quiz team (a team's leader is the user who created it); Sam plays in it.
INSERT INTO Generic_Configuration (Id, Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Id, Create_Date, Amend_Id, Amend_Date) VALUES
	(13433, 109897, 1, 1026, 'Riverside Rockets', 'Quiz team', 200002, '2024-01-01T00:00:00', 200002, '2024-01-01T00:00:00');

INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Create_Id, Create_Date, Amend_Id) VALUES
	(13433, 17, 200002, 2, 1026, 200002, '2024-01-01T00:00:00', 200002),
	(13433, 17, 200003, 2, 1026, 200002, '2024-01-01T00:00:00', 200002);

-- The files of the learner's seeded documents (the First Aid evidence and the food-hygiene certificate).
INSERT INTO Blobs (Container, File_Name, Content_Type, Content) VALUES
	('documents', '8801_first-aid-certificate.pdf', 'application/pdf', CAST('%PDF-1.4
1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj
2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj
3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >> endobj
4 0 obj << /Length 47 >> stream
BT /F1 12 Tf 10 50 Td (First Aid at Work) Tj ET
endstream endobj
5 0 obj << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> endobj
trailer << /Root 1 0 R >>
%%EOF
' AS BLOB)),
	('documents', '8802_food-hygiene-certificate.pdf', 'application/pdf', CAST('%PDF-1.4
1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj
2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj
3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >> endobj
4 0 obj << /Length 50 >> stream
BT /F1 12 Tf 10 50 Td (Food Hygiene Level 2) Tj ET
endstream endobj
5 0 obj << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> endobj
trailer << /Root 1 0 R >>
%%EOF
' AS BLOB));

-- The terms ask to read the staff handbook first ("Read Me").
INSERT INTO Resources (ResourceId, MultiId, BrandingId, ResourceType, FileName, Description, Active, ResourceCategoryId, Hosting_Type, CreateDate) VALUES
	(9005, 109897, NULL, 'PDF', 'Staff Handbook.pdf', 'Staff Handbook', 1, NULL, 'Azure Storage', '2022-01-01T00:00:00');
INSERT INTO Blobs (Container, File_Name, Content_Type, Content) VALUES
	('resources', '9005_Staff Handbook.pdf', 'application/pdf', CAST('%PDF-1.4
1 0 obj << /Type /Catalog /Pages 2 0 R >> endobj
2 0 obj << /Type /Pages /Kids [3 0 R] /Count 1 >> endobj
3 0 obj << /Type /Page /Parent 2 0 R /MediaBox [0 0 200 100] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >> endobj
4 0 obj << /Length 44 >> stream
BT /F1 12 Tf 10 50 Td (Staff Handbook) Tj ET
endstream endobj
5 0 obj << /Type /Font /Subtype /Type1 /BaseFont /Helvetica >> endobj
trailer << /Root 1 0 R >>
%%EOF
' AS BLOB));
UPDATE Terms SET ResourceId = 9005 WHERE Id = 1;

-- A single user's course (Health and Safety, not started yet).
INSERT INTO Single_Products (SingleId, ProductId, Status, Percentage_Complete) VALUES
	(300001, 3002, NULL, 0);

-- Events. Team members (position 11) are expected at the Food Safety Workshop; their requests for a place go to a
-- site manager (key 797 links positions), looked for up to two levels above them (organisation key 1400); site managers hold
-- the role (260) the event pages take line managers from. Sam's request came with a note (table 117); Sam also was on the
-- past workshop; the reasons the register offers when someone did not attend (table 107, key 768). Managers book their staff
-- (organisation key 317: the pending system's "Book My Staff" button, shown to managers only; without "booking form" in it the
-- others request a place and confirm it as before).
INSERT INTO EventConfig (EventConfigId, MultiId, EventCourseNameId, PositionId, CompletionOrder, Description) VALUES
	(1, 109897, 11, 11, 1, 'Team members attend the Food Safety Workshop');
INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Link_Description, Create_Date) VALUES
	(11, 43, 12, 43, 797, 'Team members ask site managers', '2024-01-01T00:00:00');
INSERT INTO Generic_Int (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Create_Date, Amend_Date) VALUES
	(109897, 1, 1400, 2, '2024-01-01T00:00:00', '2024-01-01T00:00:00');
INSERT INTO Roles (RoleId, MultiId, Description, Colour) VALUES
	(260, 109897, 'Line Manager', '#1565C0');
INSERT INTO MultiUser_Roles (RoleId, MultiUserId) VALUES
	(260, 200002);
INSERT INTO Generic_Notes (Parent_Id, Table_Id, Note, Amend_Id, Amend_Date) VALUES
	(601, 117, 'Left-handed: needs a left-handed knife', 200003, date('now', '-1 days') || 'T08:00:00');
INSERT INTO EventBookings (EventBookingId, EventCourseId, MultiUserId, Attended, BookingDate, CreateId, CreateDate, AttendanceConfirmed) VALUES
	(505, 405, 200003, NULL, date('now', '-20 days') || 'T09:00:00', 200006, date('now', '-20 days') || 'T09:00:00', 1);
INSERT INTO Generic_Configuration (Parent_Id, Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Value, Description, Create_Date, Amend_Date) VALUES
	(0, 107, 768, 'Illness', 'Not attended reason', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(0, 107, 768, 'Rota clash', 'Not attended reason', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(0, 107, 768, 'No show', 'Not attended reason', '2024-01-01T00:00:00', '2024-01-01T00:00:00'),
	(109897, 1, 317, 'Pending System Book Staff Button', 'Event bookings', '2024-01-01T00:00:00', '2024-01-01T00:00:00');

-- The Kitchen Team also attends the Food Safety Workshop (area Workshops) and agrees the annual review (area Reviews).
INSERT INTO Pathway_Folders (Id, Pathway_Group_Id, Parent_Id, Icon_Id, Description, Order_Index) VALUES
	(513, 411, 501, 4101, 'Workshops', 3),
	(514, 411, 501, 4101, 'Reviews', 4);
INSERT INTO Pathway_Items (Id, Pathway_Group_Id, Parent_Id, Category_Id, Order_Index, GroupOrder, Icon_Id, Description, Action, Action_Data, Action_Data_2) VALUES
	(604, 411, 513, NULL, 1, 1, 4102, 'Attend the Food Safety Workshop', 'Event', '11', NULL),
	(605, 411, 514, NULL, 1, 1, 4102, 'Agree your annual review', 'Appraisals', '501', NULL);

-- News. Site managers (position 12, key 658) post articles, besides the admins.
INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Link_Description, Create_Date) VALUES
	(109897, 1, 12, 43, 658, 'Site managers post news', '2024-01-01T00:00:00');

-- A coffee chat the manager had with the learner last week (accepted and completed).
INSERT INTO Coffee_Chats (Id, MultiId, RequesterId, TopicId, Location, StartTime, EndTime, Note, Completed, CreateDate) VALUES
	(502, 109897, 200002, 2, 'Head Office', strftime('%Y-%m-%dT14:00:00', 'now', '-7 days'), strftime('%Y-%m-%dT14:30:00', 'now', '-7 days'),
		'How the allergen course went', 1, strftime('%Y-%m-%dT%H:%M:%S', 'now', '-10 days'));
INSERT INTO Coffee_Chat_Recipients (CoffeeChatId, MultiUserId, Accepted) VALUES (502, 200001, 1);

-- A probation review the learner sends to a manager she picks (sign-off process, key 616: employee, then manager, then line manager).
INSERT INTO Appraisals (AppraisalId, MultiId, Title, Introduction, AppraisalTerm, EndDate) VALUES
	(502, 109897, 'Probation Review', '<p>How your first months went.</p>', 'Probation', '2099-12-31T00:00:00');
INSERT INTO Appraisal_Sections (AppraisalSectionId, AppraisalId, Name, Title, Introduction, SectionOrder) VALUES
	(603, 502, 'Review', 'Your first months', '', 1);
INSERT INTO Appraisal_Questions (AppraisalQuestionId, AppraisalSectionId, Name, Title, Description, QuestionType, QuestionParameters, Target, Mandatory, QuestionOrder) VALUES
	(704, 603, 'Settled', 'How have you settled in?', NULL, 'TextNoComments', '', 'Employee', NULL, 1);
INSERT INTO Appraisal_Assigns (AppraisalAssignId, AppraisalId, EmployeeMultiUserId, ManagerMultiUserId, AppraisalStatus, AssignDate) VALUES
	(804, 502, 200001, 0, 'Awaiting Employee', '2024-06-01T09:00:00');
INSERT INTO Generic_Link (Object_Id, Object_Generic_Configuration_Table_Id, Link_Id, Link_Generic_Configuration_Table_Id, Generic_Configuration_Key_Id, Link_Description, Create_Date) VALUES
	(502, 54, 1, 72, 616, 'Emp - Select Man - Select Line Man', '2024-01-01T00:00:00');
