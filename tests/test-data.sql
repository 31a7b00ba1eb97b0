-- Two related tables for the database tests: customers and their orders.
CREATE DATABASE adhocq_test;
USE adhocq_test;

CREATE TABLE customers (
  id INT NOT NULL PRIMARY KEY,
  name VARCHAR(40) NOT NULL,
  city VARCHAR(40) NULL,
  joined DATETIME NOT NULL
);

CREATE TABLE orders (
  id INT NOT NULL PRIMARY KEY,
  customer_id INT NOT NULL,
  amount INT NOT NULL,
  note VARCHAR(40) NULL
);

INSERT INTO customers (id, name, city, joined) VALUES
  (1, 'Ada', 'London', '2020-01-15 09:30:00'),
  (2, 'Bob', NULL, '2021-06-01 14:05:09'),
  (3, 'Carla', 'Paris, "Left Bank"', '2022-11-30 23:59:59'),
  (4, 'Dan', 'Rome', '2023-03-03 03:03:03');

INSERT INTO orders (id, customer_id, amount, note) VALUES
  (1, 1, 100, 'first'),
  (2, 1, 50, NULL),
  (3, 2, 70, 'rush'),
  (4, 3, 30, NULL),
  (5, 4, 20, 'gift'),
  (6, 4, 5, NULL);
