-- Tables of the automation log (SQLLogger), for PostgreSQL. Load with: psql -f schema.sql <database>
CREATE TABLE "Machines" ("ID" serial PRIMARY KEY, "MachineName" varchar(256) NOT NULL UNIQUE);
CREATE TABLE "Tasks" ("ID" serial PRIMARY KEY, "TaskName" varchar(256) NOT NULL UNIQUE);
CREATE TABLE "Transports" ("ID" serial PRIMARY KEY, "Transport" varchar(64) NOT NULL UNIQUE);
-- In the order of BuildLogger's Transport numbers (Emulator 1 ... None 5), which it also writes.
INSERT INTO "Transports" ("Transport") VALUES ('Emulator'), ('USB'), ('Serial'), ('Network'), ('None');
CREATE TABLE "Branches" ("ID" serial PRIMARY KEY, "Branch" varchar(256) NOT NULL UNIQUE);
CREATE TABLE "Flavors" ("ID" serial PRIMARY KEY, "Flavor" varchar(64) NOT NULL UNIQUE);
CREATE TABLE "Requestors" ("ID" serial PRIMARY KEY, "Requestor" varchar(256) NOT NULL UNIQUE);
CREATE TABLE "BuildRequestors" ("ID" serial PRIMARY KEY, "BuildNumber" integer NOT NULL UNIQUE,
  "RequestorID" integer NOT NULL REFERENCES "Requestors");
CREATE TABLE "Logs" ("ID" serial PRIMARY KEY, "BuildNumber" integer NOT NULL,
  "BranchID" integer NOT NULL REFERENCES "Branches", "FlavorID" integer NOT NULL REFERENCES "Flavors",
  "TaskID" integer NOT NULL REFERENCES "Tasks", "TransportID" integer NOT NULL,
  "MachineID" integer NOT NULL REFERENCES "Machines", "ResultID" integer NOT NULL,
  "PassCount" integer NOT NULL, "FailCount" integer NOT NULL, "SkipCount" integer NOT NULL,
  "KnownFailureCount" integer NOT NULL, "TotalTestCases" integer NOT NULL,
  "TaskStart" timestamp NOT NULL, "TaskEnd" timestamp NOT NULL, "Link" varchar(1024));
CREATE TABLE "TestLogs" (LIKE "Logs" INCLUDING ALL);
CREATE TABLE "TestSuites" ("ID" serial PRIMARY KEY, "Name" varchar(256) NOT NULL UNIQUE, "Location" varchar(1024),
  "TestOwner" varchar(256), "DevOwner" varchar(256), "PMOwner" varchar(256));
CREATE TABLE "TestMethods" ("ID" serial PRIMARY KEY, "SuiteID" integer NOT NULL REFERENCES "TestSuites",
  "TestMethod" varchar(512) NOT NULL, UNIQUE ("SuiteID", "TestMethod"));
CREATE TABLE "ClrProfilerData" ("ID" serial PRIMARY KEY, "InclTime" integer NOT NULL, "ExclTime" integer NOT NULL,
  "MethodID" integer NOT NULL REFERENCES "TestMethods", "LogID" integer NOT NULL, "LogFile" varchar(1024),
  "CompareWithBaseline" integer NOT NULL);
CREATE TABLE "ClrProfilerBaseline" ("ID" serial PRIMARY KEY,
  "ClrProfilerRunID" integer NOT NULL REFERENCES "ClrProfilerData", "MethodID" integer NOT NULL REFERENCES "TestMethods");
