-- Schema of the payment API, applied once to a fresh PostgreSQL database.
-- Status letters: top-ups P = pending, A = approved, X = failed;
-- transactions P = pending, S = success, F = failed (and refunded).

CREATE TABLE partners (
    id            bigserial PRIMARY KEY,
    usercode      text NOT NULL UNIQUE,
    name          text,
    email         text,
    mobile        text,
    avail_balance numeric(18,2) NOT NULL DEFAULT 0
);

CREATE TABLE client_configurations (
    usercode text PRIMARY KEY REFERENCES partners (usercode),
    api_key  text NOT NULL
);

CREATE TABLE services (
    service_id int PRIMARY KEY,
    agency_id  int NOT NULL,
    name       text NOT NULL
);

INSERT INTO services (service_id, agency_id, name) VALUES
    (12, 4, 'BX payout'),
    (13, 13, 'Razorpay top-up'),
    (14, 6, 'Bill payment'),
    (15, 5, 'EaseBuzz wallet top-up'),
    (40, 30, 'Payout (bill-pay aggregator)'),
    (41, 31, 'AutoPe'),
    (42, 32, 'Cashfree'),
    (43, 33, 'Easebuzz Edu'),
    (44, 34, 'OpenMoney'),
    (45, 35, 'Unlimit'),
    (46, 36, 'Worldline');

CREATE TABLE partner_topups (
    topup_id        bigserial PRIMARY KEY,
    partner_id      bigint NOT NULL REFERENCES partners (id),
    parent_id       bigint,
    topup_type      text,
    amount          numeric(18,2) NOT NULL,
    topup_mode      smallint,
    bene_account    text,
    bene_bank       text,
    bene_bank_name  text,
    dep_bank        text,
    deposite_bank   text,
    dep_bank_branch text,
    deposite_date   text,
    tran_ref        text,
    bank_txn_no     text,
    remarks         text,
    status          text NOT NULL DEFAULT 'P',
    file_path       text,
    user_by         text,
    action          text,
    service_id      int NOT NULL REFERENCES services (service_id),
    order_id        text,
    initiate_id     uuid UNIQUE,
    payment_link    text,
    redirect_uri    text,
    request_date    timestamp NOT NULL DEFAULT now(),
    updated_by      text,
    updated_at      timestamp
);

CREATE TABLE transactions (
    tran_id         bigserial PRIMARY KEY,
    partner_id      bigint NOT NULL REFERENCES partners (id),
    service_id      int NOT NULL REFERENCES services (service_id),
    agency_id       int NOT NULL,
    tran_reference  text,
    tran_reference1 text,
    tran_type       text,
    tran_desc       text,
    tran_amount     numeric(18,2) NOT NULL,
    tran_fee        numeric(18,2) NOT NULL DEFAULT 0,
    agency_comm     numeric(18,2) NOT NULL DEFAULT 0,
    status          text NOT NULL,
    udf1            text,
    udf2            text,
    udf3            text,
    udf4            text,
    udf5            text,
    udf6            text,
    user_by         text,
    is_comm         text,
    created_at      timestamp NOT NULL DEFAULT now()
);

CREATE TABLE partner_outlets (
    id            bigserial PRIMARY KEY,
    partner_id    bigint NOT NULL REFERENCES partners (id),
    outlet_id     text NOT NULL,
    remarks       text,
    response_data text,
    created_at    timestamp NOT NULL DEFAULT now()
);

