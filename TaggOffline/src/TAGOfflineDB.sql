-- Schema of TAGOfflineDB.db, the local database beside Ellelia.exe.
CREATE TABLE MusicFiles (Active TEXT, Album TEXT, Artist TEXT, BPM TEXT, Duration TEXT, FileName TEXT, FilePath TEXT, Genre TEXT, ElleliaGenre TEXT, Selected TEXT, Title TEXT, TrackNo TEXT, Usage TEXT);
CREATE TABLE MusicFilesTemp (Active TEXT, Album TEXT, Artist TEXT, BPM TEXT, Duration TEXT, FileName TEXT, FilePath TEXT, Genre TEXT, ElleliaGenre TEXT, Selected TEXT, Title TEXT, TrackNo TEXT, Usage TEXT);
CREATE TABLE SearchSelectedFolders (FolderName TEXT, Path TEXT, Selected TEXT);
CREATE TABLE UserSelectedFolders (FolderName TEXT, Path TEXT, Selected TEXT);
CREATE TABLE MusicalGenreTab (genre_name TEXT, ellelia_genre TEXT);
CREATE TABLE Workout (Id TEXT, Mp3File TEXT);
CREATE TABLE Training (Id TEXT, Mp3File TEXT);
CREATE TABLE ApplicationInfo (VersionNo INTEGER, CurrentVersion TEXT, DownloadFrom TEXT, DownloadDate TEXT, ReleaseDate TEXT);
INSERT INTO MusicalGenreTab VALUES ('Rock','pop-rock'), ('Pop','pop-rock'), ('Pop-Rock','pop-rock'), ('Funk','funk-disco-soul'),
 ('Disco','funk-disco-soul'), ('Soul','funk-disco-soul'), ('R&B','rnb'), ('Rhythm and Blues','rnb'), ('Rap','Rap'), ('Hip-Hop','Rap'),
 ('Techno','techno-rave'), ('Trance','techno-rave'), ('Rave','techno-rave'), ('World','world music'), ('Reggae','world music'),
 ('Latin','world music'), ('House','house-electro'), ('Electronic','house-electro'), ('Dance','house-electro'),
 ('Classical','save no use'), ('Country','save no use'), ('Speech','save no use');
INSERT INTO Workout VALUES ('12','12.mp3'), ('21','21.mp3');
INSERT INTO Training VALUES ('4','4.mp3'), ('5','5.mp3');
INSERT INTO ApplicationInfo VALUES (1,'1.1.0','','01/01/2026','01/01/2026');
