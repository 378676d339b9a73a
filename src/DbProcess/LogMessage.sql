CREATE TABLE IF NOT EXISTS LogMessage (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    description TEXT,
    exceptionInfo TEXT,
    screenBase64 TEXT,
    taskId TEXT,
    level TEXT,
    createTime TEXT,
    beginTime TEXT,
    endTime TEXT,
    patientSn TEXT,
    takeUpTime TEXT
);
