-- Functions and procedures the code calls that MariaDB (sql_mode=ORACLE) lacks.
-- nvl, nvl2, decode, sysdate, to_char(date), add_months, rownum, dual, || and sequences are built in.
DELIMITER //

-- to_date(text, mask): Oracle masks yyyy, mm, dd, hh24/hh, mi, ss with any separators. As in Oracle the
-- text may stop early (missing fields take year/month of today, day 1, time 0); it may not carry more
-- fields than the mask, and a text that is no date raises an error.
CREATE OR REPLACE FUNCTION to_date(p_str VARCHAR2, p_fmt VARCHAR2) RETURN DATE DETERMINISTIC
AS
  v_fmt VARCHAR2(100) := LOWER(p_fmt);
  v_order VARCHAR2(10) := '';
  v_nums VARCHAR2(200);
  v_cnt INT;
  v_val VARCHAR2(20);
  y VARCHAR2(4) := DATE_FORMAT(SYSDATE(), '%Y');
  m VARCHAR2(2) := DATE_FORMAT(SYSDATE(), '%m');
  d VARCHAR2(2) := '1';
  h VARCHAR2(2) := '0';
  mi VARCHAR2(2) := '0';
  s VARCHAR2(2) := '0';
  v_res DATE;
BEGIN
  IF p_str IS NULL OR TRIM(p_str) = '' THEN
    RETURN NULL;
  END IF;
  WHILE LENGTH(v_fmt) > 0 LOOP
    IF v_fmt LIKE 'yyyy%' THEN v_order := v_order || 'Y'; v_fmt := SUBSTR(v_fmt, 5);
    ELSIF v_fmt LIKE 'hh24%' THEN v_order := v_order || 'H'; v_fmt := SUBSTR(v_fmt, 5);
    ELSIF v_fmt LIKE 'hh%' THEN v_order := v_order || 'H'; v_fmt := SUBSTR(v_fmt, 3);
    ELSIF v_fmt LIKE 'mm%' THEN v_order := v_order || 'M'; v_fmt := SUBSTR(v_fmt, 3);
    ELSIF v_fmt LIKE 'mi%' THEN v_order := v_order || 'I'; v_fmt := SUBSTR(v_fmt, 3);
    ELSIF v_fmt LIKE 'dd%' THEN v_order := v_order || 'D'; v_fmt := SUBSTR(v_fmt, 3);
    ELSIF v_fmt LIKE 'ss%' THEN v_order := v_order || 'S'; v_fmt := SUBSTR(v_fmt, 3);
    ELSE v_fmt := SUBSTR(v_fmt, 2);
    END IF;
  END LOOP;
  v_nums := TRIM(BOTH ',' FROM REGEXP_REPLACE(p_str, '[^0-9]+', ','));
  v_cnt := CASE WHEN v_nums IS NULL THEN 0 ELSE LENGTH(v_nums) - LENGTH(REPLACE(v_nums, ',', '')) + 1 END;
  IF v_cnt = 0 OR v_cnt > LENGTH(v_order) OR NVL(LENGTH(REGEXP_REPLACE(p_str, '[0-9 :./-]', '')), 0) > 0 THEN
    SIGNAL SQLSTATE '22007' SET MESSAGE_TEXT = 'to_date: text does not match the format';
  END IF;
  FOR i IN 1 .. v_cnt LOOP
    v_val := SUBSTRING_INDEX(SUBSTRING_INDEX(v_nums, ',', i), ',', -1);
    CASE SUBSTR(v_order, i, 1)
      WHEN 'Y' THEN y := v_val; WHEN 'M' THEN m := v_val; WHEN 'D' THEN d := v_val;
      WHEN 'H' THEN h := v_val; WHEN 'I' THEN mi := v_val; ELSE s := v_val;
    END CASE;
  END LOOP;
  IF LENGTH(y) <> 4 OR m + 0 NOT BETWEEN 1 AND 12 OR h + 0 > 23 OR mi + 0 > 59 OR s + 0 > 59 THEN
    SIGNAL SQLSTATE '22007' SET MESSAGE_TEXT = 'to_date: not a valid date';
  END IF;
  v_res := STR_TO_DATE(y || '-' || m || '-' || d || ' ' || h || ':' || mi || ':' || s, '%Y-%m-%d %H:%i:%s');
  IF v_res IS NULL OR DAY(v_res) <> d + 0 THEN
    SIGNAL SQLSTATE '22007' SET MESSAGE_TEXT = 'to_date: not a valid date';
  END IF;
  RETURN v_res;
END;
//

-- trunc(date): the day without its time. The code truncates dates only.
CREATE OR REPLACE FUNCTION trunc(p_date DATE) RETURN DATE DETERMINISTIC
AS
BEGIN
  RETURN CAST(CAST(p_date AS DATE) AS DATETIME);
END;
//

-- to_number(text): the number a text spells (numbers pass as they are); any other text is an error.
CREATE OR REPLACE FUNCTION to_number(p_str VARCHAR2) RETURN DOUBLE DETERMINISTIC
AS
BEGIN
  IF TRIM(p_str) NOT REGEXP '^[-+]?([0-9]+[.]?[0-9]*|[.][0-9]+)([eE][-+]?[0-9]+)?$' THEN
    SIGNAL SQLSTATE '22018' SET MESSAGE_TEXT = 'invalid number';
  END IF;
  RETURN CAST(TRIM(p_str) AS DOUBLE);
END;
//

-- wm_concat(x): the non-null values of a group joined with commas (NULL for none).
CREATE OR REPLACE AGGREGATE FUNCTION wm_concat(p_val VARCHAR2) RETURN VARCHAR2
AS
  v_res VARCHAR2(32000);
BEGIN
  LOOP
    FETCH GROUP NEXT ROW;
    IF p_val IS NOT NULL THEN
      v_res := CASE WHEN v_res IS NULL THEN p_val ELSE v_res || ',' || p_val END;
    END IF;
  END LOOP;
EXCEPTION
  WHEN NO_DATA_FOUND THEN RETURN v_res;
END;
//

-- NUMTODSINTERVAL(n, unit): the interval of n days (hours, minutes, seconds) in Oracle's text form
-- '+000000000 hh:mi:ss.000000000', which the code cuts with substr.
CREATE OR REPLACE FUNCTION NUMTODSINTERVAL(p_n NUMBER, p_unit VARCHAR2) RETURN VARCHAR2 DETERMINISTIC
AS
  v_s NUMBER := ABS(p_n) * CASE UPPER(p_unit) WHEN 'DAY' THEN 86400 WHEN 'HOUR' THEN 3600 WHEN 'MINUTE' THEN 60 ELSE 1 END;
BEGIN
  RETURN CASE WHEN p_n < 0 THEN '-' ELSE '+' END || LPAD(FLOOR(v_s / 86400), 9, '0') || ' '
    || LPAD(FLOOR(MOD(v_s, 86400) / 3600), 2, '0') || ':' || LPAD(FLOOR(MOD(v_s, 3600) / 60), 2, '0') || ':'
    || LPAD(FLOOR(MOD(v_s, 60)), 2, '0') || '.000000000';
END;
//

-- B2CUpdateBHZT: the next record number for a table name, one counter per name in BHZT.
CREATE OR REPLACE PROCEDURE B2CUpdateBHZT(p_TBLNAME IN VARCHAR2, p_JLBH OUT NUMBER)
AS
BEGIN
  INSERT INTO BHZT (TBLNAME, JLBH) VALUES (UPPER(p_TBLNAME), 1)
    ON DUPLICATE KEY UPDATE JLBH = JLBH + 1;
  SELECT JLBH INTO p_JLBH FROM BHZT WHERE TBLNAME = UPPER(p_TBLNAME);
END;
//

-- getspnametype(order method): the SPXSM_NAME.TYPE whose names a channel shows; the names are kept
-- under the order method's own code (NULL when none is given, so the caller falls back to the name).
CREATE OR REPLACE FUNCTION getspnametype(p_dhfs VARCHAR2) RETURN NUMBER DETERMINISTIC
AS
BEGIN
  RETURN CASE WHEN p_dhfs REGEXP '^[0-9]+$' THEN p_dhfs + 0 END;
END;
//

-- getspsx(sales unit): the product name followed by its attribute values ('-1' = no value).
CREATE OR REPLACE FUNCTION getspsx(p_xsmsp_id NUMBER) RETURN VARCHAR2
AS
  v_res VARCHAR2(400);
BEGIN
  SELECT NAME || CASE WHEN NVL(SXVAL1, '-1') <> '-1' THEN ' ' || SXVAL1 END
              || CASE WHEN NVL(SXVAL2, '-1') <> '-1' THEN ' ' || SXVAL2 END
    INTO v_res FROM SPXSM WHERE XSMSP_ID = p_xsmsp_id;
  RETURN v_res;
EXCEPTION
  WHEN NO_DATA_FOUND THEN RETURN NULL;
END;
//

-- calcqgflag(promotion): state of a flash sale: 未开始 (not started), 已结束 (ended or stopped),
-- 已抢完 (sold out: quantity sold reached the total), 抢购中 (running).
CREATE OR REPLACE FUNCTION calcqgflag(p_jlbh NUMBER) RETURN VARCHAR2
AS
  v_ksrq DATE;
  v_jsrq DATE;
  v_status NUMBER;
  v_total NUMBER;
  v_sold NUMBER;
BEGIN
  SELECT KSRQ, JSRQ, STATUS, NVL(TOTALNUM, 0) INTO v_ksrq, v_jsrq, v_status, v_total
    FROM B2C_CXD WHERE JLBH = p_jlbh;
  SELECT NVL(SUM(XSSL), 0) INTO v_sold FROM B2C_CXDSP WHERE JLBH = p_jlbh;
  IF SYSDATE < v_ksrq THEN RETURN '未开始'; END IF;
  IF SYSDATE > v_jsrq OR v_status <> 2 THEN RETURN '已结束'; END IF;
  IF v_total > 0 AND v_sold >= v_total THEN RETURN '已抢完'; END IF;
  RETURN '抢购中';
EXCEPTION
  WHEN NO_DATA_FOUND THEN RETURN NULL;
END;
//

-- SPENCRYPT(id) / SPDECRYPT(text): product ids hidden in URLs as upper-case hex, and back.
CREATE OR REPLACE FUNCTION SPENCRYPT(p_id NUMBER) RETURN VARCHAR2 DETERMINISTIC
AS
BEGIN
  RETURN HEX(AES_ENCRYPT(CAST(p_id AS CHAR), 'brireto-spid'));
END;
//
CREATE OR REPLACE FUNCTION SPDECRYPT(p_str VARCHAR2) RETURN NUMBER DETERMINISTIC
AS
BEGIN
  RETURN CAST(AES_DECRYPT(UNHEX(p_str), 'brireto-spid') AS CHAR) + 0;
END;
//

-- bit(n, pos): 1 when bit pos (1 = lowest) of n is set, else 0 (channel on-sale flags SPXSMKC.SXBJ).
CREATE OR REPLACE FUNCTION bit(p_val NUMBER, p_pos NUMBER) RETURN NUMBER DETERMINISTIC
AS
BEGIN
  RETURN CASE WHEN p_pos >= 1 AND (NVL(p_val, 0) >> (p_pos - 1)) & 1 = 1 THEN 1 ELSE 0 END;
END;
//

-- tbl_gethyjfcxd(crm member id, points type): the running points promotions (B2C_HYJFCXD, STATUS 2,
-- CXLX = type) the member may still get: of his group (B2C_HYGROUPITEM by VIP type, ZCBJ or member id;
-- none = everyone) and under the total and per-member counts. MariaDB has no table functions: the list
-- comes as a JSON array of JLBH, to read with JSON_TABLE(.., '$[*]' COLUMNS (JLBH NUMBER PATH '$')).
CREATE OR REPLACE FUNCTION tbl_gethyjfcxd(p_crmhyid VARCHAR2, p_jftype NUMBER) RETURN VARCHAR2
AS
  v_res VARCHAR2(4000);
BEGIN
  SELECT '[' || NVL(GROUP_CONCAT(C.JLBH ORDER BY C.JLBH), '') || ']' INTO v_res
    FROM B2C_HYJFCXD C, B2C_HYXX H
   WHERE H.CRMHYID = p_crmhyid AND C.STATUS = 2 AND C.CXLX = p_jftype
     AND C.KSRQ <= SYSDATE AND C.JSRQ >= SYSDATE
     AND (C.HYGROUPID IS NULL OR EXISTS (SELECT 1 FROM B2C_HYGROUP G, B2C_HYGROUPITEM I
           WHERE G.JLBH = C.HYGROUPID AND I.JLBH = G.JLBH AND G.STATUS = 2
             AND (I.VIPTYPE = H.VIPTYPE OR I.ZCBJ = H.ZCBJ OR I.HYID = H.ID)))
     AND (NVL(C.MAXCOUNT, 0) = 0 OR (SELECT COUNT(1) FROM B2C_HYJFBDD B WHERE B.YDJH = C.JLBH) < C.MAXCOUNT)
     AND (NVL(C.HYMAXCOUNT, 0) = 0
          OR (SELECT COUNT(1) FROM B2C_HYJFBDD B WHERE B.YDJH = C.JLBH AND B.HYID = H.ID) < C.HYMAXCOUNT);
  RETURN v_res;
END;
//

DELIMITER ;

-- pg_encrypt_decrypt: the reversible encryption of stored secrets (operator and member passwords,
-- group-buy codes). ENCRYPT_3KEY_MODE gives upper-case hex; the same text and mode always give the
-- same result, so stored values can be compared with a freshly encrypted input.
DELIMITER //
CREATE OR REPLACE PACKAGE pg_encrypt_decrypt AS
  FUNCTION ENCRYPT_3KEY_MODE(p_text VARCHAR2, p_mode VARCHAR2) RETURN VARCHAR2;
  FUNCTION DECRYPT_3KEY_MODE(p_text VARCHAR2, p_mode VARCHAR2) RETURN VARCHAR2;
END;
//
CREATE OR REPLACE PACKAGE BODY pg_encrypt_decrypt AS
  FUNCTION ENCRYPT_3KEY_MODE(p_text VARCHAR2, p_mode VARCHAR2) RETURN VARCHAR2 AS
  BEGIN
    RETURN HEX(AES_ENCRYPT(p_text, 'brireto-3key-' || p_mode));
  END;
  FUNCTION DECRYPT_3KEY_MODE(p_text VARCHAR2, p_mode VARCHAR2) RETURN VARCHAR2 AS
  BEGIN
    RETURN CAST(AES_DECRYPT(UNHEX(p_text), 'brireto-3key-' || p_mode) AS CHAR);
  END;
END;
//
DELIMITER ;
