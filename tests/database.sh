#!/usr/bin/env bash
# Starts PostgreSQL and creates the role, database and table that the SQL source's tests read (run as root).
set -eu
service postgresql start
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
DROP DATABASE IF EXISTS activefield;
DROP ROLE IF EXISTS activefield;
CREATE ROLE activefield LOGIN PASSWORD 'activefield';
CREATE DATABASE activefield OWNER activefield;
SQL
PGPASSWORD=activefield psql -q -h localhost -U activefield activefield <<'SQL'
CREATE TABLE colours (id text, name text);
INSERT INTO colours VALUES ('red', 'Red'), ('green', 'Green'), ('blue', 'Blue'), ('rose&gold', 'Rose & Gold <O''Neil''s>');
SQL
