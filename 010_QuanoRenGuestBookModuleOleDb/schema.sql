-- GuestBook module tables.
-- O2401_1 message: 1 guid, 2 id, 3 name, 4 head, 5 QQ, 6 email, 36 home page, 7 subject, 8 time, 9 content,
--   10 replier guid, 11 reply time, 12 reply, 13 IP, 14 private, 37 password, 15 sex guid, 32 sex name,
--   16 checked, 33 category guid, 34 category name, 35 parent guid, 17 languages.
CREATE TABLE O2401_1 (P2401_1_1 GUID, P2401_1_2 COUNTER, P2401_1_3 TEXT, P2401_1_4 TEXT, P2401_1_5 TEXT, P2401_1_6 TEXT, P2401_1_36 TEXT, P2401_1_7 TEXT, P2401_1_8 DATETIME, P2401_1_9 MEMO, P2401_1_10 GUID, P2401_1_11 DATETIME, P2401_1_12 MEMO, P2401_1_13 TEXT, P2401_1_14 BIT DEFAULT 0, P2401_1_37 TEXT, P2401_1_15 GUID, P2401_1_32 TEXT, P2401_1_33 GUID, P2401_1_34 TEXT, P2401_1_35 GUID, P2401_1_16 BIT DEFAULT 0, P2401_1_17 TEXT);
-- O2401_2 sex: 18 guid, 19 id, 20 name, 21 languages.
CREATE TABLE O2401_2 (P2401_2_18 GUID, P2401_2_19 COUNTER, P2401_2_20en TEXT, P2401_2_20zh TEXT, P2401_2_21 TEXT);
-- O2401_3 category: 23 guid, 24 id, 25 parent guid, 26 name, 27 order, 28 path of ancestor ids, 29 languages.
CREATE TABLE O2401_3 (P2401_3_23 GUID, P2401_3_24 COUNTER, P2401_3_25 GUID, P2401_3_26en TEXT, P2401_3_26zh TEXT, P2401_3_27 INTEGER, P2401_3_28 TEXT, P2401_3_29 TEXT);
