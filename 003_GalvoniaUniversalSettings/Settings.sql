-- The table that SqlSettingsProvider and SqlWithCacheSettingsProvider read and write.
CREATE TABLE Settings (
    settingKey NVARCHAR(255) NOT NULL,
    settingValue NVARCHAR(4000) NULL,
    userIdentifier NVARCHAR(255) NULL
);
