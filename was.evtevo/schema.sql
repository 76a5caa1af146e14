-- Tables of the usage statistics and domain criteria that SQLOperations reads and writes.
-- Columns stand in the order that SQLOperations reads them by index.
CREATE TABLE QAD (
  domain VARCHAR(255) NOT NULL,
  mustcontain VARCHAR(1024),
  menu INT NOT NULL DEFAULT 0,
  menuindex INT NOT NULL DEFAULT 0
);

CREATE TABLE qusage (
  domain VARCHAR(255) NOT NULL,
  vtotal INT NOT NULL DEFAULT 0,
  vfailed INT NOT NULL DEFAULT 0,
  vpassed INT NOT NULL DEFAULT 0,
  display INT NOT NULL DEFAULT 0,
  mature INT,
  maturedisplay INT NOT NULL DEFAULT 0
);

CREATE TABLE formatlog (
  format VARCHAR(64) NOT NULL,
  count INT NOT NULL DEFAULT 0
);

CREATE TABLE connectmethod (
  method VARCHAR(64) NOT NULL,
  count INT NOT NULL DEFAULT 0
);

CREATE TABLE HDX4Record (
  month VARCHAR(2) NOT NULL,
  count INT NOT NULL DEFAULT 0
);
